/*
 * Reads and edits an NLog XML configuration for one thing: the logger rule that writes to the
 * target named "fileTarget", together with that target's file path. A rule may be a live element
 * or commented out; a commented rule is parsed from its comment text and treated as switched off.
 * ReadFileLogLevelAndPath reports the level, Off for a commented rule, and the log directory.
 * WriteFileLogLevel compares against those values, rewrites fileName and/or minlevel, and saves
 * only if something changed. Every XPath uses the prefix s1 bound to the NLog schema namespace, so
 * elements outside that namespace are not found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;
using NLog.LayoutRenderers;

namespace Torritix.QuickConnect.Common.Tools
{
    /// <summary>
    /// One rule as shown to the user: the rule element and whether it is live (true) or was
    /// recovered from a comment (false).
    /// </summary>
    public class NLogRuleNode
    {
        public XmlNode NodeForUI { get; set; }

        public bool NodeIsOn { get; set; }

        public NLogRuleNode(XmlNode nodeForUI, bool nodeIsOn)
        {
            NodeForUI = nodeForUI;
            NodeIsOn = nodeIsOn;
        }
    }

    public class NLogConfigHelper
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();

        private static IList<LogLevel> InnerAvailableLevels = new List<LogLevel> { LogLevel.Fatal, LogLevel.Error, LogLevel.Warn, LogLevel.Info, LogLevel.Debug, LogLevel.Trace };

        /// <summary>
        /// NLog expands these tokens at run time. Here they are substituted or written literally.
        /// </summary>
        private static string NLOG_DIR_VAR = "${basedir}";
        private static string NLOG_PROCESSNAME_VAR = "${processname}";

        public static IList<NLogRuleNode> ReadLogLevelNodes(XmlNode rootNode, XmlNamespaceManager nsm)
        {
            IList<NLogRuleNode> result = new List<NLogRuleNode>();
            try
            {
                XmlNode rulesNode = GetNLogRulesNode(rootNode, nsm);
                // When the config has no rules element, rulesNode is null and the resulting
                // exception is caught below, so an empty list is returned.
                foreach (XmlNode ruleNode in rulesNode.ChildNodes)
                {
                    if (ruleNode is XmlComment)
                    {
                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            // No resolver, so parsing the comment text resolves no external
                            // entities or DTDs.
                            doc.XmlResolver = null;
                            // A comment whose text is not a well-formed element throws and is
                            // skipped, so ordinary prose comments in the rules section do not
                            // become rules.
                            doc.LoadXml((ruleNode as XmlComment).Data);
                            result.Add(new NLogRuleNode(doc.ChildNodes[0], false));
                        }
                        catch
                        {

                        }
                    }
                    else
                        result.Add(new NLogRuleNode(ruleNode, true));
                }
            }
            catch (Exception ex)
            {
                _log.DebugException("Error while trying to load log level from config", ex);
            }
            return result;
        }

        public static LogLevel ReadFileLogLevelAndPath(string configFilePath, out string path)
        {
            LogLevel loglevel = LogLevel.Off;

            // Load config

            XmlNamespaceManager nsm = null;
            XmlNode rootNode = GetNLogRootNode(configFilePath, out nsm);
            IList<NLogRuleNode> nodes = ReadLogLevelNodes(rootNode, nsm);
            // Matches only a writeTo value equal to "fileTarget" exactly; a rule writing to
            // "fileTarget,console" is not picked.
            var n = nodes.FirstOrDefault(x => x.NodeForUI.Attributes != null && x.NodeForUI.Attributes["writeTo"] != null && x.NodeForUI.Attributes["writeTo"].Value.Equals("fileTarget"));
            if (n != null)
            {
                // With no matching rule the level stays Off, the same result as a rule that is
                // commented out.
                loglevel = n.NodeIsOn ? LogLevel.FromString(n.NodeForUI.Attributes["minlevel"].Value) : LogLevel.Off;
            }

            XmlNode fileTargetNode = GetNLogFileTargetNode(rootNode, nsm);

            // The fallback is the application base directory without its trailing separator: a
            // base of C:\app\ gives C:\app.
            path = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            if (fileTargetNode != null)
            {
                // ${basedir} becomes the base directory plus a backslash, and then the file's
                // directory is taken. For example, ${basedir}logs\${processname}.log becomes
                // C:\app\logs\${processname}.log, whose directory is C:\app\logs.
                string fileName = fileTargetNode.Attributes["fileName"].Value.Replace(NLOG_DIR_VAR, Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + @"\");
                path = new FileInfo(fileName).Directory.FullName;
            }

            return loglevel;
        }


        // The message box (WPF) in a method of its own: a method that names it can't be compiled where WPF is missing (Mono).
        private static void ShowError(string message, Exception ex)
        {
            if (ex != null)
                QCMessageBox.Show(new Exception(message, ex), "Error when saving logging settings");
            else
                QCMessageBox.Show(message, "Error when saving logging settings");
        }

        /// <summary>
        /// Returns whether logging must be restarted. When the level differs, that step resets the
        /// flag, so the result depends on the level step even if the path was also changed and
        /// saved.
        /// </summary>
        public static bool WriteFileLogLevel(string configFilePath, LogLevel logLevel, string logPath)
        {
            bool shouldRestart = false;
            bool needSave = false;

            string oldPath = null;
            // The file is read once here for the current values and again just below for a fresh
            // document, which is the one edited and saved.
            LogLevel oldLevel = ReadFileLogLevelAndPath(configFilePath, out oldPath);

            XmlNamespaceManager nsm = null;
            XmlNode rootNode = GetNLogRootNode(configFilePath, out nsm);

            // This is an ordinal comparison, so C:\Logs against C:\logs, or an added trailing
            // backslash, counts as a new path.
            if (!string.Equals(oldPath, logPath))
            {
                try
                {
                    XmlNode fileTargetNode = GetNLogFileTargetNode(rootNode, nsm);
                    if (fileTargetNode != null)
                    {
                        // The whole file name is replaced by the directory plus
                        // ${processname}.log, dropping any other pattern the old name had.
                        fileTargetNode.Attributes["fileName"].Value = string.Format(@"{0}\{1}.log", logPath, NLOG_PROCESSNAME_VAR);
                        shouldRestart = needSave = true;
                    }
                }
                catch (System.Exception ex)
                {
                    ShowError(string.Format("Can't write log path: {0}", logPath), ex);
                }
            }

            if (oldLevel != logLevel)
            {
                shouldRestart = false;

                XmlNode fileNode = null;
                XmlNode xmlNode = null;
                XmlNode rulesNode = rootNode.SelectSingleNode("descendant::s1:rules", nsm);
                if (rulesNode != null)
                {
                    // Finds the first rule, live or commented, whose writeTo is "fileTarget". For
                    // a commented rule, xmlNode keeps the parsed element. Children without a
                    // writeTo attribute throw inside the try and are skipped.
                    foreach (XmlNode childNode in rulesNode.ChildNodes)
                    {
                        xmlNode = childNode;
                        try
                        {
                            if (childNode is XmlComment)
                            {
                                XmlDocument doc = new XmlDocument();
                                doc.XmlResolver = null;
                                doc.LoadXml((childNode as XmlComment).Data);

                                xmlNode = doc.ChildNodes[0];
                            }
                            if (xmlNode.Attributes["writeTo"].Value.Equals("fileTarget"))
                            {
                                fileNode = childNode;
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                if (fileNode != null)
                {
                    XmlDocument doc = rootNode.OwnerDocument;

                    // A commented rule's parsed element belongs to a separate document. It is
                    // imported, its attributes are copied onto a new logger element in the rules
                    // namespace, and that element replaces the comment, which switches the rule
                    // back on.
                    if (fileNode is XmlComment)
                    {
                        XmlNode unnecessaryNode = fileNode;
                        fileNode = xmlNode;
                        XmlNode importedOldNode = doc.ImportNode(fileNode, true);
                        XmlNode newNode = doc.CreateNode(XmlNodeType.Element, "logger", rulesNode.NamespaceURI);

                        foreach (XmlAttribute attribute in importedOldNode.Attributes)
                        {
                            newNode.Attributes.Append(attribute.Clone() as XmlAttribute);
                        }
                        newNode = doc.ImportNode(newNode, true);
                        rulesNode.ReplaceChild(newNode, unnecessaryNode);
                        fileNode = newNode;
                    }

                    // LogLevel.ToString gives the level name, such as Debug, which is the form
                    // minlevel holds.
                    fileNode.Attributes["minlevel"].Value = logLevel.ToString();
                    shouldRestart = needSave = true;
                }
                else
                {
                    ShowError("Can't find log xml node in source file", null);
                }
            }

            if (needSave)
            {
                // The edited document is written back over the same file, only when a path or
                // level change was applied.
                rootNode.OwnerDocument.Save(configFilePath);
                _log.Info("Log settings have been saved");
            }
            return shouldRestart;
        }

        private static XmlNode GetNLogRulesNode(XmlNode rootNode, XmlNamespaceManager nameSpace)
        {
            return rootNode.SelectSingleNode("descendant::s1:rules", nameSpace);
        }

        private static XmlNode GetNLogTargetsNode(XmlNode rootNode, XmlNamespaceManager nameSpace)
        {
            return rootNode.SelectSingleNode("descendant::s1:targets", nameSpace);
        }

        private static XmlNode GetNLogFileTargetNode(XmlNode rootNode, XmlNamespaceManager nsm)
        {
            // Returns null when no target is named fileTarget; readers then keep the base
            // directory as the log path.
            XmlNode fileTargetNode = rootNode.SelectSingleNode("descendant::s1:targets/s1:target[@name='fileTarget']", nsm);

            return fileTargetNode;
        }

        private static XmlNode GetNLogRootNode(string configFilePath, out XmlNamespaceManager nsm)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // The file text is parsed with no XmlResolver, so no external resources are fetched.
            doc.LoadXml(File.ReadAllText(configFilePath));
            nsm = GetNameSpaceManager(doc);

            XmlNode rootNode = doc.SelectSingleNode("descendant::s1:nlog", nsm);

            return rootNode;
        }

        private static System.Xml.XmlNamespaceManager GetNameSpaceManager(System.Xml.XmlDocument doc)
        {
            // Binds s1 to the NLog schema URI; a config that does not declare that namespace
            // matches none of the queries.
            const string LogNameSpace = "http://www.nlog-project.org/schemas/NLog.xsd";

            System.Xml.XmlNamespaceManager nsmgr = new System.Xml.XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("s1", LogNameSpace);
            return nsmgr;
        }
    }
}
