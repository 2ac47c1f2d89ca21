/*
 * Stores objects as XML through XmlSerializer, either in files or in strings.
 * SerilizeIntoToolAppFolder and DeserializeFromToolAppFolder build the same path under the roaming
 * application data folder. Writing deletes any old file through GetFullPath, and reading goes
 * through DeserializeXml. The string readers can first test the root element with CanDeserialize,
 * which parses a stream made by GenerateStreamFromString, and the clone methods chain the string
 * writer to that checked reader. Every DeserializeXml method returns null on failure instead of
 * throwing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Utilities.SerializationUtils
{
    public static class Serializer
    {
        /// <summary>
        /// Writes to AppData\productFolder\subProductFolder\sFileName, creating missing folders one
        /// level at a time. With product P and sub S\T it creates P, P\S and P\S\T under the
        /// roaming application data folder.
        /// </summary>
        public static void SerilizeIntoToolAppFolder(object oSerializationObject, string sFileName, string productFolder, string subProductFolder)
        {
            string localFolder = Path.Combine(productFolder, subProductFolder);
            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string targetFolder = Path.Combine(appDataDir, localFolder);
            if (!Directory.Exists(targetFolder))
            {
                string[] folderNames = localFolder.Split('\\');
                string actDir = appDataDir;
                for (int i = 0; i <= folderNames.Length - 1; i++)
                {
                    actDir = actDir + "\\" + folderNames[i];
                    if (!Directory.Exists(actDir))
                    {
                        Directory.CreateDirectory(actDir);
                    }
                }
            }

            // Passing true deletes any existing file before SerializeXml creates it anew.
            string fullXmlPath = GetFullPath(targetFolder, sFileName, true);

            SerializeXml(oSerializationObject, fullXmlPath);
        }

        /// <summary>
        /// Reads back what SerilizeIntoToolAppFolder wrote and returns null when the file does not
        /// exist. Otherwise DeserializeXml runs with its defaults: the text reader and no
        /// root-element check.
        /// </summary>
        public static object DeserializeFromToolAppFolder(Type oSerializationClass, string sFileName, string productFolder, string subProductFolder)
        {
            string localFolder = Path.Combine(productFolder, subProductFolder);
            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string targetFolder = Path.Combine(appDataDir, localFolder);
            string fullXmlPath = GetFullPath(targetFolder, sFileName, false);
            if (File.Exists(fullXmlPath))
            {
                return DeserializeXml(oSerializationClass, fullXmlPath);
            }

            return null;
        }

        /// <summary>
        /// Joins folder and name with a backslash. When deleteExisting is set, an existing file is
        /// removed through InputOutputUtilities.DeleteFile before the path is returned.
        /// </summary>
        public static string GetFullPath(string folder, string FileName, bool deleteExisting)
        {
            string FullPath = folder + "\\" + FileName;
            if (File.Exists(FullPath) & deleteExisting)
            {
                InputOutputUtilities.DeleteFile(FullPath);
            }

            return FullPath;
        }

        ///<summary>
        ///       SERIALIZATION
        ///</summary>
        public static void SerializeXml(object oSerializationObject, string sFileName)
        {
            // The serializer is built for the runtime type, so a derived object is written as its
            // own type. A null object throws here.
            XmlSerializer serializer = new XmlSerializer(oSerializationObject.GetType());

            sFileName = StringUtils.PrepareFileName(sFileName);

            using (FileStream fs = new FileStream(sFileName, FileMode.Create))
            {
                serializer.Serialize(fs, oSerializationObject);
            }
        }

        /// <summary>
        /// Behaves like the file SerializeXml, but the caller's serializer decides the type and
        /// shape of the XML.
        /// </summary>
        public static void SerializeXMLToFile(object oSerializationObject, string sFileName, XmlSerializer serializer)
        {
            sFileName = StringUtils.PrepareFileName(sFileName);

            using (FileStream fs = new FileStream(sFileName, FileMode.Create))
            {
                serializer.Serialize(fs, oSerializationObject);
            }
        }

        /// <summary>
        /// StringWriter reports UTF-16 as its encoding, so the XML declaration in the returned
        /// string names utf-16.
        /// </summary>
        public static string SerializeXmlToString(object oSerializationObject, XmlSerializer serializer)
        {
            using (StringWriter sw = new StringWriter())
            {
                serializer.Serialize(sw, oSerializationObject);

                StringBuilder sb = sw.GetStringBuilder();
                return sb.ToString();
            }
        }

        /// <summary>
        /// Extension form of the string serializer that builds its serializer from the runtime
        /// type. Its output also declares utf-16.
        /// </summary>
        public static string SerializeXml(this object oSerializationObject)
        {
            XmlSerializer serializer = new XmlSerializer(oSerializationObject.GetType());
            using (StringWriter sw = new StringWriter())
            {
                serializer.Serialize(sw, oSerializationObject);

                StringBuilder sb = sw.GetStringBuilder();
                return sb.ToString();
            }
        }

        /// <summary>
        /// Deep copies by writing to a string and reading it back as T through the checked string
        /// DeserializeXml. Only what XmlSerializer writes survives. If the runtime type differs
        /// from T, the root element no longer matches, the check fails and the result is null.
        /// </summary>
        public static T CloneObjectByXmlSerialization<T>(T oSerializationObject) where T : class
        {
            string serialized = SerializeXml(oSerializationObject);
            object deserialize = DeserializeXml(serialized, typeof(T), true);
            return deserialize as T;
        }

        /// <summary>
        /// Same round trip without the class constraint. A failed read makes the cast give null for
        /// reference types and throw for value types.
        /// </summary>
        public static T CloneObjectByXml<T>(this T oSerializationObject)
        {
            string serialized = SerializeXml(oSerializationObject);
            object deserialize = DeserializeXml(serialized, typeof(T), true);
            return (T)deserialize;
        }

        ///<summary>
        ///       DESERIALIZATION
        ///</summary>
        public static object DeserializeXml(Type oSerializationClass, string sFileName,
            bool useFileStreamForDeserializer = false, bool useCanDeserializeToCheck = false)
        {
            // Reads one object of oSerializationClass from a file. Returns null when the file is
            // missing, when the optional root-element check fails, or when anything throws. With
            // useFileStreamForDeserializer the raw stream is read and useCanDeserializeToCheck has
            // no effect; otherwise an XmlTextReader is used.
            object oResult;

            try
            {
                sFileName = StringUtils.PrepareFileName(sFileName);

                if (!File.Exists(sFileName))
                {
                    return null;
                }

                oResult = null;

                XmlSerializer serializer = new XmlSerializer(oSerializationClass);
                if (useFileStreamForDeserializer)
                {
                    using (FileStream fs = new FileStream(sFileName, FileMode.Open, FileAccess.Read))
                    {
                        oResult = serializer.Deserialize(fs);
                    }
                }
                else
                {
                    if (useCanDeserializeToCheck)
                    {
                        if (!CanDeserializeFile(sFileName, serializer))
                        {
                            return null;
                        }
                    }

                    using (XmlTextReader reader = new XmlTextReader(new StreamReader(sFileName)))
                    {
                        // A null XmlResolver stops the reader from fetching external resources
                        // such as DTDs or entities that the file refers to.
                        reader.XmlResolver = null;
                        oResult = serializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return oResult;
        }

        /// <summary>
        /// Returns false only when the file's root element does not match the serializer's type. If
        /// opening or reading throws, it returns true and leaves the error to the actual
        /// deserialization.
        /// </summary>
        public static bool CanDeserializeFile(string path, XmlSerializer serializer)
        {
            try
            {
                using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    XmlReader reader = XmlReader.Create(stream);
                    // Check that serializer can deserialize the document.
                    if (!serializer.CanDeserialize(reader))
                    {
                        reader.Close();
                        stream.Close();
                        return false;
                    }
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// String counterpart of CanDeserializeFile with the same rule: false only on a
        /// root-element mismatch, true on any exception.
        /// </summary>
        public static bool CanDeserialize(string s, XmlSerializer serializer)
        {
            try
            {
                using (Stream stream = GenerateStreamFromString(s))
                {
                    XmlReader reader = XmlReader.Create(stream);
                    // Check that serializer can deserialize the document.
                    if (!serializer.CanDeserialize(reader))
                    {
                        reader.Close();
                        stream.Close();
                        return false;
                    }
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Returns a rewound stream holding the string as UTF-8 bytes, owned by the caller.
        /// </summary>
        public static Stream GenerateStreamFromString(string s)
        {
            // The StreamWriter writes UTF-8, so a declaration naming utf-16, as
            // SerializeXmlToString produces, would make parsing these bytes fail. Only the exact
            // lowercase forms with a leading space are removed.
            string sBuild = s.Replace(" encoding=\"utf-16\"", "");
            sBuild = sBuild.Replace(" encoding=\"utf-8\"", "");
            MemoryStream stream = new MemoryStream();
            // The writer is flushed but not disposed, because disposing it would also close the
            // MemoryStream being returned.
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(sBuild);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Joins the sorted ModuleVersionId strings of every module in the type's assembly, each
        /// followed by a comma, so two modules give two ids and a trailing comma.
        /// </summary>
        private static string GenerateAssemblyId(Type type)
        {
            Module[] modules = type.Assembly.GetModules();
            System.Collections.ArrayList ids = new System.Collections.ArrayList();
            for (int i = 0; i < modules.Length; i++)
            {
                ids.Add(modules[i].ModuleVersionId.ToString());
            }

            ids.Sort();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ids.Count; i++)
            {
                sb.Append(ids[i].ToString());
                sb.Append(",");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Throws for a null type. Then tries to load the companion assembly named after the type's
        /// assembly with .XmlSerializers appended, and returns quietly if it cannot be loaded.
        /// </summary>
        public static void AssertCanLoadXmlSerializers(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            Assembly serializerAssembly = null;
            AssemblyName parent = type.Assembly.GetName(true);
            parent.Name = parent.Name + ".XmlSerializers";
            parent.CodeBase = null;
            parent.CultureInfo = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                serializerAssembly = Assembly.Load(parent);
            }
            catch (Exception)
            {
                return;
            }

            object[] attrs = serializerAssembly.GetCustomAttributes(typeof(XmlSerializerVersionAttribute), false);

            XmlSerializerVersionAttribute attr = ((XmlSerializerVersionAttribute)(attrs[0]));

            string actualId = GenerateAssemblyId(type);
        }

        /// <summary>
        /// Uses the same text-reader deserialization as DeserializeXml without any check, but hands
        /// a thrown exception back through exeption. A missing file also returns null while leaving
        /// exeption as passed in, so that parameter tells a failure from a missing file.
        /// </summary>
        public static object DeserializeXmlAndCatchExeption(Type oSerializationClass, string sFileName,
            ref Exception exeption)
        {
            object oDeserializedObject;

            try
            {
                sFileName = StringUtils.PrepareFileName(sFileName);

                if (!File.Exists(sFileName))
                {
                    return null;
                }

                oDeserializedObject = null;

                XmlSerializer serializer = new XmlSerializer(oSerializationClass);
                using (XmlTextReader reader = new XmlTextReader(new StreamReader(sFileName)))
                {
                    reader.XmlResolver = null;
                    oDeserializedObject = serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                exeption = ex;
                return null;
            }

            return oDeserializedObject;
        }

        /// <summary>
        /// Deserializes straight from the string with no root-element check. Null, empty or
        /// whitespace input and any exception give null.
        /// </summary>
        public static object DeserializeXmlWithoutCheck(string s, Type oSerializationClass)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(s))
                {
                    XmlSerializer serializer = new XmlSerializer(oSerializationClass);

                    object deserializedObject = null;
                    using (var reader = new StringReader(s))
                    {
                        deserializedObject = serializer.Deserialize(reader);
                    }

                    return deserializedObject;
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Optionally runs CanDeserialize on a copy stripped of its encoding declaration, while the
        /// actual read uses the original string through a StringReader. Empty or whitespace input,
        /// a failed check or any exception gives null.
        /// </summary>
        public static object DeserializeXml(string s, Type oSerializationClass, bool checkForCanDeserialize = true)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(s))
                {
                    XmlSerializer serializer = new XmlSerializer(oSerializationClass);

                    if (checkForCanDeserialize)
                    {
                        if (!CanDeserialize(s, serializer))
                        {
                            return null;
                        }
                    }

                    using (var reader = new StringReader(s))
                    {
                        return serializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }
    }
}
