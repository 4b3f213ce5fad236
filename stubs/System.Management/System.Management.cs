// Stand-in for the framework's System.Management (WMI), which Mono does not implement: only what Registration.CID calls.
// It answers "Select * From Win32_Processor" with one processor whose ProcessorID is the first 16 hex digits of /etc/machine-id.
using System.IO;

namespace System.Management
{
    public class ManagementObject
    {
        readonly string name;
        readonly object value;

        internal ManagementObject(string propertyName, object propertyValue)
        {
            name = propertyName;
            value = propertyValue;
        }

        public object this[string propertyName]
        {
            get { return string.Equals(propertyName, name, StringComparison.OrdinalIgnoreCase) ? value : throw new ArgumentException("Not found: " + propertyName); }
        }
    }

    public class ManagementObjectSearcher
    {
        readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObject[] Get()
        {
            if (!string.Equals(query.Trim(), "Select * From Win32_Processor", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException(query);
            return new[] { new ManagementObject("ProcessorID", File.ReadAllText("/etc/machine-id").Substring(0, 16).ToUpperInvariant()) };
        }
    }
}
