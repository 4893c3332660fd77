/*
 * Holds a single public integer field and defines no methods.
 */
using System.Data.SqlClient;
using System.IO.Compression;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace EmsCommandCenter
{
    public class EmsUpgrade
    {
        public int DbVersion;
    }
}
