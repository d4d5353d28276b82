/*
 * Finds the embedded DeviceMetadata.json resource for a model name and deserializes it into
 * DeviceMetadata. It returns null when no resource matches, the text is empty, or any step throws.
 */
using Gaming.API.Shared.RenreRa;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanveNia.Helper
{
    public static class DeviceMetadataReader
    {
        private const string METADATA_FILENAME = "DeviceMetadata.json";

        public static DeviceMetadata ReadFromResource(string model)
        {

            try
            {
                var assembly = Assembly.GetExecutingAssembly();

                // Matches the whole model name before the file name, so "K1" does not match a
                // resource ending "XK1.DeviceMetadata.json".
                var resourceName = assembly.GetManifestResourceNames().FirstOrDefault(x => ("." + x).EndsWith(string.Format(".{0}.{1}", model, METADATA_FILENAME)));

                if (string.IsNullOrEmpty(resourceName))
                {
                    return null;
                }

                DeviceMetadata result = null;

                string txtResult = "";
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            txtResult = reader.ReadToEnd();
                        }
                    }
                }
                // An empty resource leaves result null instead of passing empty text to the
                // deserializer.
                if (!string.IsNullOrEmpty(txtResult))
                {
                    result = JsonConvert.DeserializeObject<DeviceMetadata>(txtResult);
                }

                return result;
            }
            catch { }

            // Reached after any exception, so a caller cannot tell a missing resource from
            // malformed JSON.
            return null;
        }
    }
}
