namespace EvveRo.RENBELIX.DatabaseObjects
{
    public static class RENBELIXMapping
    {
    }
}
