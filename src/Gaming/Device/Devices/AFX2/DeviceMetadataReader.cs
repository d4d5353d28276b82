/*
 * Loads one DeviceMetadata object from a JSON resource embedded in the executing assembly, and
 * keeps it on a single shared instance. The private constructor runs once, when the static field
 * is initialised, and stores the result in metaData. ReadFromResource finds the resource by file
 * name, reads it as text and deserializes it with Json.NET. A missing resource, a null stream,
 * empty text or any exception all end in null.
 */
using Gaming.API.Shared.RenreRa;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Gaming.Device.Devices.AFX2
{
    public sealed class DeviceMetadataReader
    {
        /// <summary>
        /// Static readonly initialiser, so the resource is read once, the first time the type is
        /// used, and Instance returns that same object from then on.
        /// </summary>
        private static readonly DeviceMetadataReader instance = new DeviceMetadataReader();
        private const string METADATA_FILENAME = "Afx2DeviceMetadata.json";
        private const string PRODUCT_ID = "AW988";

        /// <summary>
        /// Public and writable; it holds null whenever ReadFromResource failed, so readers must
        /// check before use.
        /// </summary>
        public DeviceMetadata metaData;

        // hide the constructor as its a singleton
        DeviceMetadataReader()
        {
            metaData = ReadFromResource(PRODUCT_ID);
        }

        public static DeviceMetadataReader Instance
        {
            get
            {
                return instance;
            }
        }

        public static DeviceMetadata ReadFromResource(string model)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // EndsWith matches whatever namespace prefix the build puts in front of the file
                // name; if several names match, the first one listed wins.
                string resourcePath = assembly.GetManifestResourceNames()
                   .FirstOrDefault(x => x.EndsWith(METADATA_FILENAME));
                if (string.IsNullOrEmpty(resourcePath))
                {
                    return null;
                }

                DeviceMetadata metadata = null;
                string json = "";
                using (Stream stream = assembly.GetManifestResourceStream(resourcePath))
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            json = reader.ReadToEnd();
                        }
                    }
                }
                // Deserialization is skipped for empty text, so metadata stays null in that case.
                if (!string.IsNullOrEmpty(json))
                {
                    metadata = JsonConvert.DeserializeObject<DeviceMetadata>(json);
                }

                return metadata;
            }
            catch
            {
            }

            // Reached only through the empty catch, so any failure while reading or parsing
            // returns null.
            return null;
        }

    }
}
