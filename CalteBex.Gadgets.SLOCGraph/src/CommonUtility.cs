/*
 * Holds the shared pieces behind the line-counting parsers: ParserSettings decides from a file
 * extension which parser applies, and Parser is the base class that owns the classifying regexes,
 * the per-run events and the file path. CreateParser checks that the file exists, looks its
 * lowercased extension up in the VB list and then the C-style list, and returns the matching
 * subclass with FilePath set, or null. Subclasses then run Parse, which calls the protected Fire
 * methods; each of these invokes its handler delegate with FilePath and a line count.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

using CalteBex.Logging;

namespace CalteBex.Gadgets.SLOCGraph
{
    #region Parser Settings
    internal class ParserSettings
    {
        #region Constants
        /// <summary>
        /// Extension lists are kept as one string with a dot before and after every extension, so a
        /// lookup can search for the extension plus a trailing dot.
        /// </summary>
        private static readonly String g_CStyleDefaults = ".cs.cpp.h.c.java.js.rc.hpp.hxx.cxx.ctc.";
        private static String g_VBDefaults              = ".vb.vbs.bas.cls.";
        #endregion

        #region Member Variables
        /// <summary>
        /// Cached lists, filled on first use from the registry value or from the defaults, and
        /// shared by all callers.
        /// </summary>
        private static string g_CStyleExtensions;
        private static string g_VBExtensions;
        #endregion

        #region Properties
        /// <summary>
        /// Returns the key that CommonUtility.GetPersistenceKey gives for "SLOCGraph", or null
        /// after logging if that call throws; each getter that uses it closes it when done.
        /// </summary>
        private static RegistryKey RegKey
        {
            get
            {
                RegistryKey regKey = null;

                try
                {
                    regKey = CommonUtility.GetPersistenceKey("SLOCGraph");
                }
                catch (Exception ex)
                {
                    SELogging.HandleException(SEExceptionPolicy.ExpectedException, ex);
                    SELogging.Write("Could not read or create reg key for SLOCGraph", SELoggingPriority.Failure);
                    regKey = null;
                }

                return regKey;
            }
        }

        #region Code Extensions
        protected static string VBExtenstionList
        {
            get
            {
                // first time in - fetch the list from the registry or store the hardcoded ext list
                // there before using it
                if (g_VBExtensions == null || g_VBExtensions.Length < 3)
                {
                    RegistryKey regKey = ParserSettings.RegKey;
                    if (regKey != null)
                    {
                        object tempVal = null;
                        try
                        {
                            tempVal = regKey.GetValue(@"VBExt");
                            if (tempVal != null)
                                g_VBExtensions = tempVal.ToString();
                            else
                            {
                                // When the value is absent, the defaults are written to the key so
                                // that later reads find it set.
                                regKey.SetValue(@"VBExt", g_VBDefaults);
                                g_VBExtensions = g_VBDefaults;
                            }
                        }
                        catch{}  // may not have a VBExt key...already have default list set

                        regKey.Close();
                    }
                }

                // Whatever the registry gave, a missing or too-short list falls back to the
                // defaults, so this getter never returns null.
                if (g_VBExtensions == null || g_VBExtensions.Length < 3)
                    g_VBExtensions = g_VBDefaults;

                return g_VBExtensions;
            }
        }
        protected static string CStyleExtenstionList
        {
            get
            {
                // first time in - fetch the list from the registry or store the hardcoded ext list
                // there before using it
                if (g_CStyleExtensions == null || g_CStyleExtensions.Length < 3)
                {
                    RegistryKey regKey = ParserSettings.RegKey;
                    if (regKey != null)
                    {
                        object tempVal = null;
                        try
                        {
                            tempVal = regKey.GetValue(@"CExt");
                            if (tempVal != null)
                                g_CStyleExtensions = tempVal.ToString();
                            else
                            {
                                regKey.SetValue(@"CExt", g_CStyleDefaults);
                                g_CStyleExtensions = g_CStyleDefaults;
                            }
                        }
                        catch{}  // may not have a CExt key...already have default list set

                        regKey.Close();
                    }
                }

                if (g_CStyleExtensions == null || g_CStyleExtensions.Length < 3)
                    g_CStyleExtensions = g_CStyleDefaults;

                return g_CStyleExtensions;
            }
        }
        #endregion

        #endregion

        #region Extension Helper Functions
        /// <summary>
        /// Appends a dot before searching, so ".c" becomes ".c." and cannot match inside ".cs.",
        /// while ".cs" becomes ".cs." and is found. Anything shorter than 2 characters, such as ""
        /// or ".", is rejected before the lookup. The search is case-sensitive, which is why
        /// CreateParser lowercases the extension.
        /// </summary>
        public static bool IsVBExtension(string fileExt)
        {
            if (fileExt == null || fileExt.Length < 2) 
                return false;

            return (ParserSettings.VBExtenstionList.IndexOf(fileExt + ".") >= 0);
        }
        public static bool IsCStyleExtension(string fileExt)
        {
            if (fileExt == null || fileExt.Length < 2) 
                return false;

            return (ParserSettings.CStyleExtenstionList.IndexOf(fileExt + ".") >= 0);
        }
        #endregion
    }
    #endregion

    #region Parser
    public abstract class Parser
    {
        #region Enum ParseState
        /// <summary>
        /// The line classes a parser moves between; NewBlock means no run has started yet, so
        /// leaving it fires no end event.
        /// </summary>
        protected enum ParseState
        {
            NewBlock,
            InMLComment,
            InCode,
            InWhitespace,
            InSLComment
        };
        #endregion

        #region Region Member Variables
        /// <summary>
        /// Shared by every pattern: compiled, case-insensitive, and with unnamed groups not
        /// captured.
        /// </summary>
        private static RegexOptions s_RegexOpts = RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture;
        #endregion

        #region Member Variables
        /// <summary>
        /// Backing delegates for the four events; the add and remove accessors below change them
        /// while holding a lock on the instance.
        /// </summary>
        private CodeStatCallback m_OnEndComment;
        private CodeStatCallback m_OnEndWhitespace;
        private CodeStatCallback m_OnEndCode;
        private CodeStatCallback m_OnEndFile;

        private static Regex s_StartMLCommentRE;
        private static Regex s_EndMLCommentRE;
        private static Regex s_SingleLineCommentRE;
        private static Regex s_VBLineCommentRE;
        private static Regex s_WhitespaceRE;

        private string m_filePath;
        #endregion

        public abstract void Parse();
        protected Parser() { /* do nothing */ }
        /// <summary>
        /// Returns null when the file does not exist or its extension is in neither list. The VB
        /// list is checked first, so an extension present in both lists gets a VBStyleParser.
        /// Example: "Main.CS" gives ".cs", which is found in the C-style defaults and yields a
        /// CStyleParser.
        /// </summary>
        public static Parser CreateParser(string filePath)
        {
            Parser parser = null;
            if (System.IO.File.Exists(filePath))
            {
                string fileExt = System.IO.Path.GetExtension(filePath).ToLower();
                if (ParserSettings.IsVBExtension(fileExt))
                {
                    parser = new VBStyleParser();
                }
                else if (ParserSettings.IsCStyleExtension(fileExt))
                {
                    parser = new CStyleParser();
                }

                if (parser != null)
                    parser.FilePath = filePath;
            }

            return parser;
        }

        #region Events
        public event CodeStatCallback OnEndComment
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnEndComment += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnEndComment -= value; }
        }
        /// <summary>
        /// Invokes the handler delegate directly with FilePath and the length of the comment run
        /// just closed.
        /// </summary>
        protected void FireEndComment(int numLines)
        {
            this.m_OnEndComment(this.FilePath, numLines);
        }

        public event CodeStatCallback OnEndWhitespace
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnEndWhitespace += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnEndWhitespace -= value; }
        }
        protected void FireEndWhitespace(int numLines)
        {
            this.m_OnEndWhitespace(this.FilePath, numLines);
        }

        public event CodeStatCallback OnEndCode
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnEndCode += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnEndCode -= value; }
        }
        protected void FireEndCode(int numLines)
        {
            this.m_OnEndCode(this.FilePath, numLines);
        }

        public event CodeStatCallback OnEndFile
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.m_OnEndFile += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.m_OnEndFile -= value; }
        }
        /// <summary>
        /// Unlike the other Fire methods, the count here is the whole file's line total, or -1 when
        /// Parse failed.
        /// </summary>
        protected void FireEndFile(int numLines)
        {
            this.m_OnEndFile(this.FilePath, numLines);
        }
        #endregion

        #region Properties
        protected Regex StartMLCommentRE
        {
            get
            {
                // Each pattern is built on first use and kept in a static field, so all parser
                // instances share one compiled Regex.
                if (s_StartMLCommentRE == null)
                {
                    s_StartMLCommentRE = new Regex("/\\*", s_RegexOpts);
                }

                return s_StartMLCommentRE;
            }
        }

        protected Regex EndMLCommentRE
        {
            get
            {
                if (s_EndMLCommentRE == null)
                {
                    s_EndMLCommentRE = new Regex("\\*/", s_RegexOpts);
                }
                
                return s_EndMLCommentRE;
            }
        }

        protected Regex SingleLineCommentRE
        {
            get
            {
                if (s_SingleLineCommentRE == null)
                {
                    // Only a line whose first non-blank characters are // matches; code followed
                    // by a trailing // comment does not match and is counted as code.
                    s_SingleLineCommentRE = new Regex("^\\s*//", s_RegexOpts);
                }

                return s_SingleLineCommentRE;
            }
        }

        protected Regex WhitespaceRE
        {
            get
            {
                if (s_WhitespaceRE == null)
                {
                    // Matches an empty line or a line made only of whitespace, braces and
                    // semicolons, so "  };" or "{" counts as whitespace rather than code.
                    s_WhitespaceRE = new Regex("^[\\s\\{\\}\\;]*$", s_RegexOpts);
                }

                return s_WhitespaceRE;
            }
        }

        protected Regex VBLineCommentRE
        {
            get
            {
                if (s_VBLineCommentRE == null)
                {
                    // Matches a line whose first non-blank character is an apostrophe.
                    s_VBLineCommentRE = new Regex("^\\s*\\'", s_RegexOpts);
                }

                return s_VBLineCommentRE;
            }
        }

        protected string FilePath
        {
            get { return this.m_filePath; }
            set { this.m_filePath = value; }
        }
        #endregion
    }
    #endregion
}
