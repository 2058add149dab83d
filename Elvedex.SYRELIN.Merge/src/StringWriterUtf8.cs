/*
 * StringWriter whose Encoding property reports UTF-8 instead of the default UTF-16.
 */
using System.IO;
using System.Text;

namespace Elvedex.SYRELIN.Merge
{
    public class StringWriterUtf8 : StringWriter
    {
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
