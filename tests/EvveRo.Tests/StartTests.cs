using Xunit;

namespace EvveRo.Tests
{
    public class StartTests
    {
        [Fact]
        public void EntityLoadsWithItsWarehouse()
        {
            TestDatabase.Reset();
            Assert.Equal("ACME", Default.vEntity_EntityID.Trim());
            Default.ActivateDataWarehouse();
            Assert.Contains(TestDatabase.WarehouseDb, Default.vDataWarehouse_StringConnect);
            Assert.True(Default.dicDataSource.ContainsKey(1));
        }
    }
}
