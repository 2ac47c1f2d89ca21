using System;
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ExtendedData
{
    public class AssemblyInfo
    {
        public AssemblyInfo()
        {
          
        }
        public AssemblyInfo(DateTime dateOfCreation,DateTime dateOfConfigurationType, string configurationName, string configurationGUID)
        {
            ConfigurationTypeDate = dateOfConfigurationType;
            DateOfCreation = dateOfCreation;
            ConfigurationName = configurationName;
            ConfigurationGUID = configurationGUID;
        }
        public AssemblyInfo(DateTime dateOfCreation, string configurationGUID, DefaultWorkShopmanager config) : this(dateOfCreation, config.Date, config.ConfigurationName, configurationGUID)
        {

        }
        public DateTime ConfigurationTypeDate = new DateTime(2000, 1, 1);
        public DateTime DateOfCreation = new DateTime(2000, 1, 1);
        private string _configurationName;
        public string ConfigurationName
        {
            get
            {
                return _configurationName;
            }
            set
            {
                _configurationName = value;
            }
        }
        private string _configurtaionGUID;
        public string ConfigurationGUID
        {
            get
            {
                return _configurtaionGUID;
            }
            set
            {
                _configurtaionGUID = value;
            }
        }
        private string _assemblyName = "-";
        public string AssemblyName
        {
            get
            {
                return _assemblyName;
            }
            set
            {
                _assemblyName = value;
            }
        }

        public void Persist(Autodesk.Revit.DB.AssemblyInstance assembly)
        {
            AssemblyName = assembly.AssemblyTypeName;
            Persist(assembly,this, AssemblyPersistance.FieldName);
        }

        public static void Persist(Autodesk.Revit.DB.Element element,object obj,string fieldName)
        {
            Autodesk.Revit.DB.ExtensibleStorage.Schema schema = AssemblyPersistance.GetOrCreateSchema();
            if (schema != null)
            {
                Autodesk.Revit.DB.ExtensibleStorage.Entity entity = new Autodesk.Revit.DB.ExtensibleStorage.Entity(schema);

                Autodesk.Revit.DB.ExtensibleStorage.Entity entityOld = element.GetEntity(schema);

                IDictionary<string, string> dictionary = new Dictionary<string, string>();

                Autodesk.Revit.DB.ExtensibleStorage.Field field = schema.GetField(AssemblyPersistance.FieldName);

                if (entityOld.IsValid())
                {
                    entity = entityOld;
                    dictionary = entity.Get<IDictionary<string, string>>(field);
                }
                if (dictionary.ContainsKey(fieldName))
                {
                    dictionary[fieldName] = Extentions.Utilities.Serializer.SerializeXml(obj);
                }
                else
                {
                    dictionary.Add(fieldName, Extentions.Utilities.Serializer.SerializeXml(obj));
                }
                entity.Set(field, dictionary);
                element.SetEntity(entity);
            }
        }

        /// <summary>
        /// Persist original configuration that view was created with.
        /// This configuration is used if user wants to rebuild the view using the same configuration
        /// or wants to inherit configuration setting to other smart assembly creation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="originalConfig"></param>
        public static void PersistAsOriginal(Autodesk.Revit.DB.Element element,AssemblyViewInstanceConfig originalConfig)
        {
            PersistConfiguration(element, originalConfig, false);
        }
        /// <summary>
        /// Persists instace configuration.
        /// This type of configuration user for datach and rebuild of the resulting views on the
        /// smart assembly
        /// </summary>
        /// <param name="element"></param>
        /// <param name="originalConfig"></param>
        public static void PersistAsInstance(Autodesk.Revit.DB.Element element, AssemblyViewInstanceConfig originalConfig)
        {
            PersistConfiguration(element, originalConfig, true);
        }
        /// <summary>
        /// Gets assembly info from the revit element
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static AssemblyInfo Get(Autodesk.Revit.DB.Element assembly)
        {
            var info = Get<AssemblyInfo>(assembly, AssemblyPersistance.FieldName);
            if (info == null) return new AssemblyInfo();
            return info;
        }

        /// <summary>
        /// Generic get data from element persisance
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static T Get<T>(Autodesk.Revit.DB.Element element, string fieldName) where T : class
        {
            T ret = null;
            try
            {
                if (element != null)
                {
                    Autodesk.Revit.DB.ExtensibleStorage.Schema schema = AssemblyPersistance.GetSchema();
                    if (schema != null)
                    {
                        Autodesk.Revit.DB.ExtensibleStorage.Entity entity = element.GetEntity(schema);
                        if (entity != null)
                        {
                            if (entity.IsValid())
                            {
                                IDictionary<string, string> dictionary = entity.Get<IDictionary<string, string>>(AssemblyPersistance.FieldName);
                                try
                                {
                                    if (dictionary != null && dictionary.ContainsKey(fieldName))
                                    {
                                        ret = BelveTra.Utilities.SerializationUtils.Serializer.DeserializeXml(dictionary[fieldName], typeof(T), true) as T;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Gets instance configuration
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static AssemblyViewInstanceConfig GetInstanceConfiguration(Autodesk.Revit.DB.Element element)
        {
            var info = Get<AssemblyViewInstanceConfig>(element, AssemblyPersistance.ConfigurationFieldName);
           if (info == null || !info.IsInstanceConfiguration) return null;
           return info;
        }
        /// <summary>
        /// You will get all values stored on the SAV elements
        /// </summary>
        /// <param name="element"> SAA Assemby element</param>
        /// <returns> Dictionary values for Assembly persisted element</returns>
        public static IDictionary<string, string> GetAssemblyEntityValues(Autodesk.Revit.DB.Element element)
        {
            IDictionary<string, string> dictionary = null;
            try
            {
                if (element != null)
                {
                    Autodesk.Revit.DB.ExtensibleStorage.Schema schema = AssemblyPersistance.GetSchema();
                    if (schema != null)
                    {
                        Autodesk.Revit.DB.ExtensibleStorage.Entity entity = element.GetEntity(schema);
                        if (entity != null)
                        {
                            if (entity.IsValid())
                            {
                                 dictionary = entity.Get<IDictionary<string, string>>(AssemblyPersistance.FieldName);
                                return dictionary;
                            }
                        }
                    }
                }
            }
            catch { }
            return dictionary;
        }
        /// <summary>
        /// If there is no instance configuration tool will generate instance configuration from previously
        /// saved configuration.
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static AssemblyViewInstanceConfig GetOrCreateInstanceConfiguration(Autodesk.Revit.DB.AssemblyInstance assembly)
        {
            var config = Get<AssemblyViewInstanceConfig>(assembly, AssemblyPersistance.ConfigurationFieldName);
            if (config == null)
            {
                config= new AssemblyViewInstanceConfigFactory().CreateInstanceConfiguration(assembly);
                if (config == null) return null;
            }
            config.IsInstanceConfiguration = true;
            config.Element = assembly;
            return config;
        }

        public static void DeleteField(IEnumerable<Autodesk.Revit.DB.Element> elements,string fieldName)
        {
            foreach (var element in elements)
            {
                DeleteField(element, fieldName);
            }
        }

        public static void DeleteField(Autodesk.Revit.DB.Element element, string fieldName)
        {
            try
            {
                if (element != null)
                {
                    Autodesk.Revit.DB.ExtensibleStorage.Schema schema = AssemblyPersistance.GetSchema();
                    if (schema != null)
                    {
                        Autodesk.Revit.DB.ExtensibleStorage.Entity entity = element.GetEntity(schema);
                        if (entity != null)
                        {
                            if (entity.IsValid())
                            {
                                IDictionary<string, string> dictionary = entity.Get<IDictionary<string, string>>(AssemblyPersistance.FieldName);
                                if (dictionary != null && dictionary.ContainsKey(fieldName))
                                {
                                    dictionary.Remove(fieldName);
                                    Autodesk.Revit.DB.ExtensibleStorage.Field field = schema.GetField(AssemblyPersistance.FieldName);
                                    entity.Set(field, dictionary);
                                    element.SetEntity(entity);
                                }
                            }
                        }
                    }
                }
            }
            catch { }

        }


        /// <summary>
        ///     Check if smart assembly information has extended data stored
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static bool HasExtendedData(Autodesk.Revit.DB.Element assembly)
        {
            return AssemblyPersistance.HasExtendedData(assembly);
        }
        /// <summary>
        /// Check if element has instance of configuration
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool HasInstanceConfiguration(Autodesk.Revit.DB.Element element)
        {
            return GetInstanceConfiguration(element) != null;
        }

        /// <summary>
        /// Private Persist configuration method
        /// </summary>
        /// <param name="element"></param>
        /// <param name="originalConfig"></param>
        /// <param name="isInstance"></param>
        private static void PersistConfiguration(Autodesk.Revit.DB.Element element, AssemblyViewInstanceConfig originalConfig, bool isInstance)
        {
            var beforeIstanceConfig = originalConfig.IsInstanceConfiguration;
            originalConfig.IsInstanceConfiguration = isInstance;
            try
            {
                Persist(element, originalConfig, AssemblyPersistance.ConfigurationFieldName);
            }
            finally
            {
                originalConfig.IsInstanceConfiguration = beforeIstanceConfig;
            }
        }
        /// <summary>
        /// Get actual configuration from the smart assembly
        /// </summary>
        /// <param name="assembly">Smart assembly</param>
        /// <returns>Configuration</returns>
        public static DefaultWorkShopmanager GetAssemblyConfiguration(Autodesk.Revit.DB.AssemblyInstance assembly)
        {
            DefaultWorkShopmanager config = null;
            try
            {
                var instance = GetInstanceConfiguration(assembly);
                if (instance != null) return instance.Configuration;
                var info = Get(assembly);
                if (!string.IsNullOrWhiteSpace(info.ConfigurationName))
                {
                    return Classes.XmlConfigurations.AssemblyViewConfigRepository.GetConfigByName(assembly.Document, info.ConfigurationName);
                }
            }
            catch { }
            return config;
        }
    }
}
