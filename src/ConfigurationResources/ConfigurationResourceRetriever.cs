using System;
using System.Data;
using System.IO;

namespace Torrimex.Obdatra.ConfigurationResources
{
    /// <summary>
    /// Loads configuration data sets from the XML files shipped beside the program
    /// </summary>
    public static class ConfigurationResourceRetriever
    {
        /// <summary>
        /// Reads &lt;T's name&gt;.xml into a new T
        /// </summary>
        public static T GetDataSet<T>() where T : DataSet, new()
        {
            T dataSet = new T();
            // The file is looked up in the program's base directory, not the working directory; a
            // type named Foo reads Foo.xml.
            dataSet.ReadXml(Path.Combine(AppContext.BaseDirectory, typeof(T).Name + ".xml"));
            return dataSet;
        }
    }
}
