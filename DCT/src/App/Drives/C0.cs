/*
 * Declares contracts with no behavior of their own: stream holding, automation peer supply, width
 * and point callbacks, an item state set and shared string-keyed lookup tables.
 */
namespace App.Drives {
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using DCT.Monitoring;

    /// <summary>
    /// Handlers must assign width before returning, because it is an out parameter.
    /// </summary>
    public delegate void WidthProvider(out double width);

    internal interface IStreamHolder {
        Stream GetStream();

        void SetStream(Stream stream);

        bool HasChanges();

        void Flush();

        bool IsValid();
    }

    internal enum ItemState {
        Initial,
        Active,
        Suspended,
        Closed
    }

    internal interface IAutomationPeerProvider {
        AutomationPeer GetAutomationPeer();
    }

    internal class LookupTables {
        /// <summary>
        /// These tables are static and have no initializer, so each stays null until assigned
        /// elsewhere.
        /// </summary>
        internal static Dictionary<string, int> ValueLookup;

        internal static Dictionary<string, int> ValueIndex;

        internal static Dictionary<string, int> CodeLookup;

        internal static Dictionary<string, int> CodeIndex;

        internal static Dictionary<string, int> NameLookup;
    }

    internal delegate Point ElementPointProvider(IInputElement element);
}
