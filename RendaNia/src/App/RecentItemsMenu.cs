/*
 * Keeps two most-recently-used lists of strings for a WPF window, stores each as registry values,
 * and shows each as numbered child items under a MenuItem. Initialize must run first: it checks
 * the window and menu arguments for the chosen scope, opens or creates the registry keys, loads
 * the stored lists and builds the menus. Add calls change a list and rebuild its menu, Remove
 * calls change only the list, and none of them touch the registry. Close writes the lists back and
 * closes the keys. The scope value decides at each stage whether the primary list, the secondary
 * list or both take part.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using VFC.CommUtils;
namespace App
{
    public class RecentItemsMenu
    {
        private const string FileText = "file";
        /// <summary>
        /// Window passed to Initialize; clicks on primary entries are forwarded to it through the
        /// interface that matches scope, which Initialize has checked the window implements.
        /// </summary>
        private Window ownerWindow;
        private MenuItem primaryMenu;
        private MenuItem secondaryMenu;
        /// <summary>
        /// In-memory lists with the most recent entry at index 0; menu item positions match these
        /// indexes because the Fill methods rebuild each menu in list order.
        /// </summary>
        private List<string> primaryItems;
        private List<string> secondaryItems;
        /// <summary>
        /// Writable registry keys opened by OpenKeys; a key stays null when scope does not include
        /// its list, which is why Close tests for null.
        /// </summary>
        private RegistryKey primaryKey;
        private RegistryKey secondaryKey;
        /// <summary>
        /// Set once in Initialize; each dispatching switch rejects None and any value outside the
        /// enum.
        /// </summary>
        private MenuScope scope;
        /// <summary>
        /// Upper bound on each list's length, and the number of numbered value slots that
        /// LoadSecondaryItems reads and SaveSecondaryItems clears.
        /// </summary>
        private int maxItems = 10;
        /// <summary>
        /// Both requires the owner window to implement CombinedTarget and both menu items to be
        /// non-null.
        /// </summary>
        public enum MenuScope
        {
            None,
            Primary,
            Secondary,
            Both
        }
        public RecentItemsMenu()
        {
            primaryItems = new List<string>();
            secondaryItems = new List<string>();
        }
        /// <summary>
        /// Dispatches to the loaders for the lists in scope; OpenKeys must already have set the
        /// matching keys, or the loader fails on a null key. Most methods catch any exception and
        /// rethrow a new one whose message is a fixed prefix plus the caught message, so nested
        /// failures build a chain of prefixes in one string; the caught exception object itself is
        /// not attached.
        /// </summary>
        private void LoadItems()
        {
            try
            {
                switch (scope)
                {
                    case MenuScope.Primary:
                        LoadPrimaryItems();
                        break;
                    case MenuScope.Secondary:
                        LoadSecondaryItems();
                        break;
                    case MenuScope.Both:
                        LoadPrimaryItems();
                        LoadSecondaryItems();
                        break;
                    case MenuScope.None:
                    default:
                        throw new Exception("c80d24643fe330a9fe9a6ce5e0422cb77");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c80d24643fe330a9fe9a6ce5e0422cb77" + ex.Message);
            }
        }
        private void LoadPrimaryItems()
        {
            try
            {
                string value = string.Empty;
                // Cleared first so that a reload replaces the list rather than appending to it.
                primaryItems.Clear();
                // Entries come back in whatever order GetValueNames returns, not sorted by numeric
                // suffix; reading stops at the first missing or empty value, so any values after
                // it are dropped.
                string[] valueNames = primaryKey.GetValueNames();
                for (int index = 0; index < valueNames.Length; index += 1)
                {
                    // The cast fails for a value that is not a string, and that error is rethrown
                    // wrapped like any other.
                    value = (string)primaryKey.GetValue(valueNames[index], "");
                    if (value.Length == 0)
                    {
                        break;
                    }
                    primaryItems.Add(value);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c17acf1e21f2f28ab748dcc34c3bebd0b" + ex.Message);
            }
        }
        private void LoadSecondaryItems()
        {
            try
            {
                string valueName = string.Empty;
                string value = string.Empty;
                secondaryItems.Clear();
                // Probes fixed names, prefix plus 0, prefix plus 1 and so on up to maxItems-1; a
                // gap ends the scan, so with values at 0, 1 and 3 only two entries load.
                for (int index = 0; index < maxItems; index += 1)
                {
                    valueName = "c176ed200ce21b63fa446bea8e4b35e1b" + index.ToString();
                    value = (string)secondaryKey.GetValue(valueName, "");
                    if (value.Length == 0)
                    {
                        break;
                    }
                    secondaryItems.Add(value);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c507e3435368c464f536e170ba4717849" + ex.Message);
            }
        }
        /// <summary>
        /// An empty list is not written at all, so whatever values its key already holds stay in
        /// place and load again next time.
        /// </summary>
        private void SaveItems()
        {
            try
            {
                switch (scope)
                {
                    case MenuScope.Primary:
                        if (primaryItems.Count > 0)
                        {
                            SavePrimaryItems();
                        }
                        break;
                    case MenuScope.Secondary:
                        if (secondaryItems.Count > 0)
                        {
                            SaveSecondaryItems();
                        }
                        break;
                    case MenuScope.Both:
                        if (primaryItems.Count > 0)
                        {
                            SavePrimaryItems();
                        }
                        if (secondaryItems.Count > 0)
                        {
                            SaveSecondaryItems();
                        }
                        break;
                    case MenuScope.None:
                    default:
                        throw new Exception("c80d24643fe330a9fe9a6ce5e0422cb77");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c2723e7fb13c7329096d760bd94f93c76" + ex.Message);
            }
        }
        /// <summary>
        /// Writes each entry under the shared name prefix plus its position, 0 first. All older
        /// values are deleted first, so saving 3 entries over 5 older ones leaves only suffixes 0
        /// to 2.
        /// </summary>
        private void SavePrimaryItems()
        {
            try
            {
                // Passing false makes a value that is already gone a no-op instead of an error.
                foreach (string oldName in primaryKey.GetValueNames())
                {
                    primaryKey.DeleteValue(oldName, false);
                }
                int index = 0;
                foreach (string item in primaryItems)
                {
                    primaryKey.SetValue("c176ed200ce21b63fa446bea8e4b35e1b" + index.ToString(), item);
                    index += 1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c3e2fd719b358e6d8c13e378d06b9724a" + ex.Message);
            }
        }
        private void SaveSecondaryItems()
        {
            try
            {
                // Overwrites slots 0 to n-1 in list order; with 3 entries it writes suffixes 0, 1
                // and 2, and the loop below deletes 3 through 9.
                int index = 0;
                foreach (string item in secondaryItems)
                {
                    secondaryKey.SetValue("c176ed200ce21b63fa446bea8e4b35e1b" + index.ToString(), item);
                    index += 1;
                }
                // Only slots below maxItems are cleared; unlike SavePrimaryItems, this leaves any
                // other value names in the key alone.
                for (; index < maxItems; index += 1)
                {
                    secondaryKey.DeleteValue("c176ed200ce21b63fa446bea8e4b35e1b" + index.ToString(), false);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("cea467612a457a90253f92a998cfff31b" + ex.Message);
            }
        }
        /// <summary>
        /// Makes sure keyPath itself exists under rootKey before the per-list sub-keys are opened;
        /// the probe handle is closed because only the key's existence matters here.
        /// </summary>
        private void OpenKeys(RegistryKey rootKey, string keyPath)
        {
            try
            {
                RegistryKey existingKey = rootKey.OpenSubKey(keyPath);
                if (existingKey == null)
                {
                    rootKey.CreateSubKey(keyPath);
                }
                else
                {
                    existingKey.Close();
                }
                switch (scope)
                {
                    case MenuScope.Primary:
                        OpenPrimaryKey(rootKey, keyPath);
                        break;
                    case MenuScope.Secondary:
                        OpenSecondaryKey(rootKey, keyPath);
                        break;
                    case MenuScope.Both:
                        OpenPrimaryKey(rootKey, keyPath);
                        OpenSecondaryKey(rootKey, keyPath);
                        break;
                    case MenuScope.None:
                        throw new Exception("cddee613918a38ff0bb2156057a94f75b");
                    default:
                        throw new Exception("c80d24643fe330a9fe9a6ce5e0422cb77");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c474bb0bc351572c2afe262ee7a7a55fb" + ex.Message);
            }
        }
        private void OpenPrimaryKey(RegistryKey rootKey, string keyPath)
        {
            try
            {
                // Picks one of two suffix constants depending on how keyPath ends; the resulting
                // path is opened writable and created if absent.
                if (keyPath.EndsWith("c95575c54cbebbcdf7d17d1a7df2ac1bf"))
                {
                    keyPath = keyPath + "c7d4a1e9b03f65c28e1d9a74b60f2c3e5";
                }
                else
                {
                    keyPath = keyPath + "c1b8e53f07a9d264c5e0f81a3d79b62c4";
                }
                // Opened with write access because SavePrimaryItems later deletes and sets values
                // through this same handle.
                primaryKey = rootKey.OpenSubKey(keyPath, true);
                if (primaryKey == null)
                {
                    primaryKey = rootKey.CreateSubKey(keyPath);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c6ac8cf9459dd245d1f499ee1e4ae5b74" + ex.Message);
            }
        }
        /// <summary>
        /// Same steps as OpenPrimaryKey with a different pair of suffixes, so the two lists are
        /// kept under separate keys.
        /// </summary>
        private void OpenSecondaryKey(RegistryKey rootKey, string keyPath)
        {
            try
            {
                if (keyPath.EndsWith("c95575c54cbebbcdf7d17d1a7df2ac1bf"))
                {
                    keyPath = keyPath + "c9e27c0b54d1a83f6e4b07d92a15c8f36";
                }
                else
                {
                    keyPath = keyPath + "ff235e6f718ab0eed23121d76a3d433b5";
                }
                secondaryKey = rootKey.OpenSubKey(keyPath, true);
                if (secondaryKey == null)
                {
                    secondaryKey = rootKey.CreateSubKey(keyPath);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c54383337fa23042a48a4baa511c3437a" + ex.Message);
            }
        }
        private void FillMenus()
        {
            try
            {
                switch (scope)
                {
                    case MenuScope.Primary:
                        FillPrimaryMenu();
                        break;
                    case MenuScope.Secondary:
                        FillSecondaryMenu();
                        break;
                    case MenuScope.Both:
                        FillPrimaryMenu();
                        FillSecondaryMenu();
                        break;
                    case MenuScope.None:
                    default:
                        throw new Exception("c80d24643fe330a9fe9a6ce5e0422cb77");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c5e222f4f6bf929ccc0c62f087372a1d2" + ex.Message);
            }
        }
        private void FillPrimaryMenu()
        {
            try
            {
                // Rebuilt from scratch on each call, so menu positions match primaryItems indexes,
                // which OnPrimaryItemClick relies on.
                primaryMenu.Items.Clear();
                if (primaryItems.Count == 0)
                {
                    // An empty list leaves a disabled parent item with no children.
                    primaryMenu.IsEnabled = false;
                    return;
                }
                primaryMenu.IsEnabled = true;
                MenuItem menuItem = null;
                int index = 1;
                foreach (string path in primaryItems)
                {
                    menuItem = new MenuItem();
                    // Numbering starts at 1: the third entry's header begins with 3, followed by
                    // the constant separator and then the short name after the replacement.
                    int number = index++;
                    menuItem.Header = number.ToString() + "c4a06d3e8b1f7925c0e6d4b83a7f1e5d2" + GetShortName(path).Replace("c6f3b9a20d4e81c75b2a9e06f3d18c7b4", "c2e806731d43fb409f7adbf1137d3c477");
                    // The tooltip keeps the full string because the header shows only the
                    // shortened form.
                    menuItem.ToolTip = path;
                    menuItem.Click += new RoutedEventHandler(OnPrimaryItemClick);
                    primaryMenu.Items.Add(menuItem);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c210a5c94b2c803b6214adfa3a411c3b1" + ex.Message);
            }
        }
        private void FillSecondaryMenu()
        {
            try
            {
                secondaryMenu.Items.Clear();
                if (secondaryItems.Count == 0)
                {
                    secondaryMenu.IsEnabled = false;
                    return;
                }
                secondaryMenu.IsEnabled = true;
                MenuItem menuItem = null;
                int index = 1;
                foreach (string path in secondaryItems)
                {
                    menuItem = new MenuItem();
                    int number = index++;
                    // Same layout as the primary menu, but the short name gets no replacement
                    // step.
                    menuItem.Header = number.ToString() + "c4a06d3e8b1f7925c0e6d4b83a7f1e5d2" + GetShortName(path);
                    menuItem.ToolTip = path;
                    menuItem.Click += new RoutedEventHandler(OnSecondaryItemClick);
                    secondaryMenu.Items.Add(menuItem);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c008ccfd96116013f92e3214ab3e02f3b" + ex.Message);
            }
        }
        /// <summary>
        /// Returns the text that starts one character past the start of the first match of the
        /// constant; with no match, the input comes back whole. For a match at index 4 in a
        /// 12-character string, Substring(5, 7) returns the last 7 characters.
        /// </summary>
        private string GetShortName(string path)
        {
            int separatorIndex = path.IndexOf("c95575c54cbebbcdf7d17d1a7df2ac1bf");
            if (separatorIndex == -1)
            {
                return path;
            }
            string shortName = path.Substring(separatorIndex + 1, path.Length - (separatorIndex + 1));
            return shortName;
        }
        /// <summary>
        /// Checks the arguments for the chosen scope before any registry work, then runs OpenKeys,
        /// LoadItems and FillMenus in that order: the keys must be open before loading, and the
        /// lists must be loaded before the menus are built. Any failure surfaces as one wrapped
        /// exception.
        /// </summary>
        public void Initialize(Window window, MenuItem primaryMenuItem, MenuItem secondaryMenuItem, RegistryKey rootKey, string keyPath, MenuScope menuScope)
        {
            try
            {
                // These fields are set before validation, so a failed call still leaves them
                // changed.
                ownerWindow = window;
                scope = menuScope;
                switch (scope)
                {
                    case MenuScope.Primary:
                        // Primary needs IMessageHandler because OnPrimaryItemClick casts the
                        // window to it in this scope.
                        if (!(ownerWindow is IMessageHandler))
                        {
                            throw new Exception("c8d35630215fa44b4c918ab86b1af1ca4");
                        }
                        if (primaryMenuItem == null)
                        {
                            throw new Exception("cb1f899ff12ae5297e5decfa9427a4f7c");
                        }
                        primaryMenu = primaryMenuItem;
                        break;
                    case MenuScope.Secondary:
                        // Secondary checks only for ITextSink; in single-list scopes, the menu
                        // item argument for the other list is ignored.
                        if (!(ownerWindow is ITextSink))
                        {
                            throw new Exception("c2f1dc87d8593db6aac351547336cd7cf");
                        }
                        if (secondaryMenuItem == null)
                        {
                            throw new Exception("c387e29ea3ce6f809d30f0255adf9f39b");
                        }
                        secondaryMenu = secondaryMenuItem;
                        break;
                    case MenuScope.Both:
                        // Both checks the window against CombinedTarget alone, the same type
                        // OnPrimaryItemClick casts to in this scope.
                        if (!(ownerWindow is CombinedTarget))
                        {
                            throw new Exception("ce5dbd093a454472c284abeb6bd02ebfc");
                        }
                        if (primaryMenuItem == null)
                        {
                            throw new Exception("cb1f899ff12ae5297e5decfa9427a4f7c");
                        }
                        primaryMenu = primaryMenuItem;
                        if (secondaryMenuItem == null)
                        {
                            throw new Exception("c387e29ea3ce6f809d30f0255adf9f39b");
                        }
                        secondaryMenu = secondaryMenuItem;
                        break;
                    case MenuScope.None:
                    default:
                        throw new Exception("c80d24643fe330a9fe9a6ce5e0422cb77");
                }
                OpenKeys(rootKey, keyPath);
                LoadItems();
                FillMenus();
            }
            catch (Exception ex)
            {
                throw new Exception("ccb6240f859746cf68fa0b512322aa122" + ex.Message);
            }
        }
        /// <summary>
        /// Null or empty input is ignored without error.
        /// </summary>
        public void AddPrimaryItem(string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                return;
            }
            try
            {
                // Removing any existing copy first moves a repeated entry to the top instead of
                // duplicating it, and frees a slot so the cap below is not hit.
                RemovePrimaryItem(item);
                // At the cap, the oldest entry at the end is dropped: with 10 entries and a new
                // string, entry 10 goes and the new one becomes entry 1, so the count stays at 10.
                if (primaryItems.Count == maxItems)
                {
                    primaryItems.RemoveAt(maxItems - 1);
                }
                primaryItems.Insert(0, item);
                // Only the menu is refreshed here; the registry is written later by Close.
                FillPrimaryMenu();
            }
            catch (Exception ex)
            {
                throw new Exception("c342909614f799a0ab572c7b18c233ad6" + ex.Message);
            }
        }
        /// <summary>
        /// Removes only the first entry that IsEqual matches and returns at once, which also ends
        /// the foreach before it can see the changed list and throw. The menu is not rebuilt here.
        /// </summary>
        public void RemovePrimaryItem(string item)
        {
            try
            {
                int index = 0;
                foreach (string existing in primaryItems)
                {
                    if (existing.IsEqual(item))
                    {
                        primaryItems.RemoveAt(index);
                        return;
                    }
                    index += 1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c4fbbc80f2d8fa8ccdbb15e9f615413b8" + ex.Message);
            }
        }
        /// <summary>
        /// Unlike AddPrimaryItem, there is no empty-string check, so the input goes straight to the
        /// list.
        /// </summary>
        public void AddSecondaryItem(string item)
        {
            try
            {
                RemoveSecondaryItem(item);
                if (secondaryItems.Count == maxItems)
                {
                    secondaryItems.RemoveAt(maxItems - 1);
                }
                secondaryItems.Insert(0, item);
                FillSecondaryMenu();
            }
            catch (Exception ex)
            {
                throw new Exception("cf5efec1de6b06f486ee641bf0f877e92" + ex.Message);
            }
        }
        public void RemoveSecondaryItem(string item)
        {
            try
            {
                int index = 0;
                foreach (string existing in secondaryItems)
                {
                    if (existing.IsEqual(item))
                    {
                        secondaryItems.RemoveAt(index);
                        return;
                    }
                    index += 1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c989a0c8567d4e89f3415b8dd022dd16f" + ex.Message);
            }
        }
        /// <summary>
        /// Saves the lists in scope, then releases whichever keys were opened.
        /// </summary>
        public void Close()
        {
            try
            {
                SaveItems();
                if (primaryKey != null)
                {
                    primaryKey.Close();
                }
                if (secondaryKey != null)
                {
                    secondaryKey.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c165429b13e862c2e1eb6f34712ec0aa0" + ex.Message);
            }
        }
        /// <summary>
        /// Runs the same save-then-close sequence as Close and does not use the event arguments.
        /// </summary>
        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                SaveItems();
                if (primaryKey != null)
                {
                    primaryKey.Close();
                }
                if (secondaryKey != null)
                {
                    secondaryKey.Close();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("c4f2cc12860cccef51a02be9576974e47" + ex.Message);
            }
        }
        /// <summary>
        /// Finds the clicked entry's string from the item's position in primaryMenu, then passes it
        /// to the owner window through the interface that matches scope.
        /// </summary>
        private void OnPrimaryItemClick(object sender, System.EventArgs e)
        {
            try
            {
                string path = string.Empty;
                // A sender that is not a MenuItem makes this cast throw, and the empty catch below
                // absorbs that error.
                MenuItem clickedItem = (MenuItem)sender;
                if (clickedItem != null)
                {
                    // IndexOf returns -1 for an item that is not in the menu; the resulting
                    // list-indexing error is also absorbed.
                    path = primaryItems[primaryMenu.Items.IndexOf(clickedItem)];
                    if (!path.IsEqual(string.Empty))
                    {
                        // Secondary scope falls to the throwing default, which is absorbed like
                        // any error here, so a click never raises an exception out of this
                        // handler.
                        switch (scope)
                        {
                            case MenuScope.Primary:
                                ((IMessageHandler)ownerWindow).Handle(path);
                                break;
                            case MenuScope.Both:
                                ((CombinedTarget)ownerWindow).Handle(path);
                                break;
                            case MenuScope.None:
                            default:
                                throw new Exception("c80d24643fe330a9fe9a6ce5e0422cb77");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        private void OnSecondaryItemClick(object sender, System.EventArgs e)
        {
            try
            {
                throw new Exception("c013ef7f4d2f9875a4e12e9197e2c1142");
            }
            catch (Exception ex)
            {
                throw new Exception("c31a44f35ce373edf00e8afb2c1350127" + ex.Message);
            }
        }
    }
}
