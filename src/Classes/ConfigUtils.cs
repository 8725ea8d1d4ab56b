/*
 * Saves and loads two settings objects, a DeviceConfig and a BasicConfig, as XML files in a Config
 * folder beside the running executable. Each Read method deserializes its file and stores the
 * result on the matching Singleton<...>.Instance, or stores a new default object when the file
 * cannot be read. Each Write method serializes whatever object is currently held there back to the
 * same path. Every path is built through GetConfigFolder, so any read or write creates the folder
 * if it is absent.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using MidiUtilities.Classes;
using Utilities;

namespace P3Tools2.Classes
{
    public sealed class ConfigUtils
    {
        /// <summary>
        /// Gets the application Config sub-folder, creating it if neccessary
        /// </summary>
        /// <returns></returns>
        public static string GetConfigFolder()
        {
            // Application.StartupPath is the folder of the running executable, so both XML files
            // sit next to it.
            string configFolder = Path.Combine(Application.StartupPath, "Config");

            // Each path getter goes through here, so merely asking for a file path creates the
            // folder on first use.
            if (!Directory.Exists(configFolder))
            {
                Directory.CreateDirectory(configFolder);
            }
            return configFolder;
        }

        public static string GetDeviceConfigFilepath()
        {
            return Path.Combine(GetConfigFolder(), "Devices.xml");
        }

        public static string GetBasicConfigFilepath()
        {
            return Path.Combine(GetConfigFolder(), "Config.xml");
        }

        //--------------------- Serialization Concerns --------------------- 

        private static bool SerializeToFile(object objToSerialize, string filePath)
        {
            bool status = false;
            TextWriter Writer = null;
            try
            {
                // StreamWriter(path) creates the file or overwrites an existing one; any exception
                // from here through serialization, including a null objToSerialize at GetType, is
                // caught and reported as false.
                Writer = new StreamWriter(filePath);
                XmlSerializer Serializer = new XmlSerializer(objToSerialize.GetType());
                Serializer.Serialize(Writer, objToSerialize);
                status = true;
            }
            catch
            {
                status = false;
            }
            finally
            {
                // Writer is still null when the StreamWriter constructor itself threw, so there is
                // nothing to close.
                if (Writer != null)
                {
                    Writer.Close();
                }
            }
            return status;
        }

        private static object DeserializeFromFile(System.Type typeOfObj, string filePath)
        {
            object objToReturn;

            TextReader reader = null;
            try
            {
                reader = new StreamReader(filePath);
                XmlSerializer Serializer = new XmlSerializer(typeOfObj);
                // A missing file, an unreadable file or XML that does not match typeOfObj all end
                // in the catch with a null result.
                objToReturn = Serializer.Deserialize(reader);
            }
            catch
            {
                objToReturn = null;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return objToReturn;
        }

        public static void WriteDeviceConfig()
        {
            SerializeToFile(Singleton<DeviceConfigInst>.Instance.DeviceConfig, GetDeviceConfigFilepath());
        }

        public static void ReadDeviceConfig()
        {
            DeviceConfig deviceConfig;
            deviceConfig = (DeviceConfig)DeserializeFromFile(typeof (DeviceConfig), GetDeviceConfigFilepath());
            // Null means the file could not be read, so a new DeviceConfig is stored instead and a
            // later WriteDeviceConfig will save that default.
            if (deviceConfig == null)
            {
                deviceConfig = new DeviceConfig();
            }

            Singleton<DeviceConfigInst>.Instance.DeviceConfig = deviceConfig;
        }

        public static void WriteBasicConfig()
        {
            SerializeToFile(Singleton<BasicConfigInst>.Instance.BasicConfig, GetBasicConfigFilepath());
        }

        public static void ReadBasicConfig()
        {
            BasicConfig basicConfig;
            basicConfig = (BasicConfig)DeserializeFromFile(typeof(BasicConfig), GetBasicConfigFilepath());
            if (basicConfig == null)
            {
                basicConfig = new BasicConfig();
            }

            Singleton<BasicConfigInst>.Instance.BasicConfig = basicConfig;
        }

    }
}
