/*
 * Holds the global language and the text providers shared by the application. ActiveVcx lazily
 * chooses a content file, comparing the copy beside the executing assembly with the copy under
 * ApplicationDataLocation by their content date. DefaultTextProvider builds a VcxTextTableLoader
 * on that choice. GetApplicationProvider creates and caches one DctTextProvider per product
 * identifier, first from a RENLATOR file and then from a VCX file. Setting LanguageName updates
 * CurrentLanguage, which TextProviderBase instances compare on each lookup to drop their cached
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

using FileHandler;
using RendaNia;

namespace App
{
    public static class TextProviders
    {
        #region Variablen

        /// <summary>
        /// Stays None until LanguageName is first set to a new value.
        /// </summary>
        private static LanguageId currentLanguage = LanguageId.None;

        private static string languageName = string.Empty;

        /// <summary>
        /// Keys are byte arrays, which the default comparer matches by reference. Only the same
        /// array instance hits the cache, and an array with equal content is loaded again as a new
        /// entry.
        /// </summary>
        private static Dictionary<byte[], IApplicationTextProvider> applicationProviders = new Dictionary<byte[], IApplicationTextProvider>();

        private static ITextProvider defaultTextProvider = null;

        /// <summary>
        /// Null means the content file is resolved again on the next read of ActiveVcx.
        /// </summary>
        private static VCX activeVcx = null;

        private static bool isFirstCall = true;
        #endregion
        #region Eigenschaften

        private static string applicationDataLocation;
        public static string ApplicationDataLocation
        {
            get { return applicationDataLocation; }
            set { applicationDataLocation = value; }
        }

        private static bool useAppLanguageWithDrive = false;
        public static bool UseAppLanguageWithDrive
        {
            get { return useAppLanguageWithDrive; }
            set { useAppLanguageWithDrive = value; }
        }

        /// <summary>
        /// Reading has a side effect: the first read after startup, or after ActiveVcx was set to
        /// null, returns false, and every later read returns true.
        /// </summary>
        public static bool IsFirstCall
        {
            get
            {
                if (isFirstCall)
                {
                    isFirstCall = false;

                    return false;
                }
                return true;
            }
        }

        public static VCX ActiveVcx
        {
            get
                {
                    // If neither file loads, this stays null, null is returned, and the next read
                    // tries again.
                    if (activeVcx == null)
                    {

                        VCX location1 = null;
                        VCX location2 = null;

                        try
                        {
                            // The embedded copy becomes active at once, so it stays in use if the
                            // second load or the date comparison fails.
                            activeVcx = location1 = new VCX(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                                                                                        @"Content\Content.vcx"), true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Read embedded content file: " + TextFormatter.FormatMessage(ex.Message), LogEntry.LogLevel.Error));
                        }

                        try
                        {
                            // A null ApplicationDataLocation makes Path.Combine throw. The
                            // exception is logged here and only the embedded copy is used.
                            location2 = new VCX(Path.Combine(TextProviders.ApplicationDataLocation, @"Content\Content.vcx"), true);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Read CF content file: " + TextFormatter.FormatMessage(ex.Message), LogEntry.LogLevel.Error));
                        }

                        try
                        {
                            // The application-data copy wins only when its date is strictly later.
                            // Equal dates keep the embedded copy. Example: embedded dated earlier
                            // than application data gives Compare < 0, so location2 is chosen.
                            if (location1 != null && location2 != null)
                            {
                                DateTime contentDateUpdate = DateTime.Parse(location1.RootFolder.ContentFile.Date);
                                DateTime contentDateOver = DateTime.Parse(location2.RootFolder.ContentFile.Date);

                                if (DateTime.Compare(contentDateUpdate, contentDateOver) < 0)
                                {
                                    activeVcx = location2;
                                }
                                else
                                {
                                    activeVcx = location1;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(new LogEntry("Content compare: " + TextFormatter.FormatMessage(ex.Message), LogEntry.LogLevel.Error));
                        }
                    }

                    return activeVcx;
                }
            set
            {
                // Assigning null also discards the default provider and re-arms IsFirstCall, so
                // the next reads rebuild from freshly resolved content. A non-null assignment
                // keeps the existing default provider.
                if (value == null)
                {
                    defaultTextProvider = null;
                    isFirstCall = true;
                }
                activeVcx = value;
            }
        }

        public static ITextProvider DefaultTextProvider
        {
            get
            {
                // If construction throws, the field stays null, null is returned, and construction
                // is retried on the next read.
                if (defaultTextProvider == null)
                {
                    try
                    {
                        defaultTextProvider = new VcxTextTableLoader(TextProviders.ActiveVcx);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(new LogEntry("AppTextProvider:" + TextFormatter.FormatMessage(ex.Message), LogEntry.LogLevel.Error));
                    }
                }
                return defaultTextProvider;
            }
        }

        public static IApplicationTextProvider GetApplicationProvider(byte[] ProductIdentifier)
        {
            // Checked first because the dictionary lookup below throws on a null key.
            if (ProductIdentifier == null) return null;

            if (TextProviders.applicationProviders.ContainsKey(ProductIdentifier))
            {
                return TextProviders.applicationProviders[ProductIdentifier];
            }

            IApplicationTextProvider appTectProvider = null;

            try
            {
                // The identifier is first tried as a micro-app id. The result is used only if the
                // RENLATOR file declares that it contains texts.
                DriveFileInfo pid1 = new DriveFileInfo();
                pid1.Identification.MicroAppId = ProductIdentifier;

                PackageDocument entry = RenlatorFileCache.LoadRenlatorFile(pid1);

                if (entry != null)
                {
                    if (entry.RENLATORFile.IdentificationInfo.ContainsTexts == true)
                    {
                        appTectProvider = new DctTextProvider(entry.RENLATORFile);

                        // Only successful providers are cached. Identifiers that yield nothing are
                        // looked up again on every call.
                        TextProviders.applicationProviders.Add(ProductIdentifier, appTectProvider);
                        return appTectProvider;
                    }
                }

                // The same info object is reused: the micro-app id is cleared and the identifier
                // is retried as a VDB definition against the VCX cache.
                pid1.Identification.MicroAppId = null;
                pid1.Identification.DefineVDB = ProductIdentifier;
                entry = RenlatorFileCache.LoadVcxFile(pid1);

                if (entry != null)
                {
                    if (entry.VCXFile.RootFolder.DCTCompatible == true)
                    {
                        appTectProvider = new DctTextProvider(entry.VCXFile);

                        TextProviders.applicationProviders.Add(ProductIdentifier, appTectProvider);
                        return appTectProvider;
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Log(new LogEntry("AppTextProvider:" + TextFormatter.FormatMessage(ex.Message), LogEntry.LogLevel.Error));
            }

            // Null when neither source supplies a usable provider or an exception was logged.
            return appTectProvider;
        }

        public static LanguageId CurrentLanguage
        {
            get
            {
                return currentLanguage;
            }
        }

        public static string LanguageName
        {
            get
            {
                return languageName;
            }
            set
            {
                // The " (Uno)" suffix is stripped before comparing, so "X (Uno)" and "X" count as
                // the same language and do not recompute the id. A null value throws from Replace.
                if (!TextProviders.languageName.Equals(value.Replace(" (Uno)", "")))
                {
                    languageName = value.Replace(" (Uno)", "");

                    currentLanguage = LanguageHelper.GetLanguageId(TextProviders.languageName);
                }
            }
        }
        #endregion
    }
}
