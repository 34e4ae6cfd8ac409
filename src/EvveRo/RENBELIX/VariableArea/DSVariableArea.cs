/*
 * Holds two nullable static values, both starting at zero, that any code in the process can read
 * or set.
 */
using System.IO;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Net.Mail;

using File = System.IO.File;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo.RENBELIX.VariableArea
{
    public static class DSVariableArea
    {
        public static int? ObjectId { get; set; } = 0;
        public static int? ObjectType { get; set; } = 0;
    }
}
