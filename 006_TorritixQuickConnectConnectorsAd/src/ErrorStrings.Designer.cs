namespace Torritix.QuickConnect.Connectors.AdsiConnector {
    using System;
    
    
    /// <summary>
    ///   Класс ресурсов со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически с помощью класса StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ErrorStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ErrorStrings() {
		}
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Torritix.QuickConnect.Connectors.AdsiConnector.ErrorStrings", typeof(ErrorStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error creating directory entry by objectReference &apos;{0}&apos;..
        /// </summary>
        internal static string CanNotCreateObject {
            get {
                return ResourceManager.GetString("CanNotCreateObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error removing directory entry by objectReference &apos;{0}&apos;..
        /// </summary>
        internal static string CanNotDeleteObject {
            get {
                return ResourceManager.GetString("CanNotDeleteObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Can&apos;t fit object name &apos;{0}&apos; into new schema..
        /// </summary>
        internal static string CanNotFitObjectName {
            get {
                return ResourceManager.GetString("CanNotFitObjectName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error obtaining string distinguished name value (objectReference) of directory entry &apos;{0}&apos;..
        /// </summary>
        internal static string CanNotGetInformationAboutObjectReference {
            get {
                return ResourceManager.GetString("CanNotGetInformationAboutObjectReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error obtaining string distinguished name value (objectReference) of  object &apos;{1}&apos; retrieved by objectReference &apos;{0}&apos;..
        /// </summary>
        internal static string CanNotGetInformationAboutObjectReferenceForObject {
            get {
                return ResourceManager.GetString("CanNotGetInformationAboutObjectReferenceForObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error retrieving schema name for object by objectReference &apos;{0}&apos;. Error converting value to ActiveDs::IADsObject..
        /// </summary>
        internal static string CanNotGetObjectClassInformationForReference {
            get {
                return ResourceManager.GetString("CanNotGetObjectClassInformationForReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Import from scope container is not allowed..
        /// </summary>
        internal static string CanNotImportFromScopeContainer {
            get {
                return ResourceManager.GetString("CanNotImportFromScopeContainer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error committing changes to directory entry by objectReference &apos;{0}&apos;..
        /// </summary>
        internal static string CanNotModifyObject {
            get {
                return ResourceManager.GetString("CanNotModifyObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error committing moving/renaming changes to directory entry by objectReference &apos;{0}&apos;..
        /// </summary>
        internal static string CanNotMoveOrRenameObject {
            get {
                return ResourceManager.GetString("CanNotMoveOrRenameObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error retrieving directory entry by objectReference &apos;{0}&apos;. No directory entry has been found or the referenced directory object is not accessible..
        /// </summary>
        internal static string CanNotResolveObjectReference {
            get {
                return ResourceManager.GetString("CanNotResolveObjectReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Updating value of reference attribute %1 is not supported..
        /// </summary>
        internal static string CanNotUpdateReferenceAttribute {
            get {
                return ResourceManager.GetString("CanNotUpdateReferenceAttribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Object &apos;{0}&apos; already exist..
        /// </summary>
        internal static string ObjectAlreadyExist {
            get {
                return ResourceManager.GetString("ObjectAlreadyExist", resourceCulture);
            }
        }
    }
}
