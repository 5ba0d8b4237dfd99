using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace App
{
    public delegate void PageCompletedHandler();

    public delegate void NextViewEventHandler();

    /// <summary>
    /// Start page: the project file to open.
    /// </summary>
    public class VcxPanel : UserControl
    {
        private readonly TextBox m_fileTextBox = new TextBox();
        private string m_file = string.Empty;

        public VcxPanel()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = Text.Translate("Project file (.vcx):"), Margin = new Thickness(5) });
            DockPanel line = new DockPanel();
            Button browse = new Button { Content = Text.Translate("Browse..."), Margin = new Thickness(5) };
            browse.Click += delegate (object sender, RoutedEventArgs e) { Browse(); };
            DockPanel.SetDock(browse, Dock.Right);
            line.Children.Add(browse);
            m_fileTextBox.Margin = new Thickness(5);
            m_fileTextBox.TextChanged += delegate (object sender, TextChangedEventArgs e) { m_file = m_fileTextBox.Text; };
            line.Children.Add(m_fileTextBox);
            panel.Children.Add(line);
            Content = panel;
        }

        public TextBox FileTextBox
        {
            get { return m_fileTextBox; }
        }

        public string VCXFile
        {
            get { return m_file; }
            set { m_file = value ?? string.Empty; m_fileTextBox.Text = m_file; }
        }

        public bool IsFileValid
        {
            get { return m_file != string.Empty && File.Exists(m_file); }
        }

        public string StatusText
        {
            get { return IsFileValid ? Text.Translate("Press Next to open the project.") : Text.Translate("Open a project file."); }
        }

        private void Browse()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "SUT project (*.vcx)|*.vcx";
            if (dialog.ShowDialog() == true)
            {
                ((IMessageHandler)Window.GetWindow(this)).Handle(dialog.FileName);
            }
        }

        public void Reset()
        {
            VCXFile = string.Empty;
        }
    }

    /// <summary>
    /// Configure page: which configuration of the project to program.
    /// </summary>
    public class DataPanel : UserControl
    {
        private readonly ProgramDomain m_domain;
        private readonly ComboBox m_modeComboBox = new ComboBox();
        private readonly ComboBox m_configurationComboBox = new ComboBox();
        private readonly ComboBoxItem m_defaultItem;
        private readonly ComboBoxItem m_customItem;

        public DataPanel(ProgramDomain domain)
        {
            m_domain = domain;
            m_defaultItem = new ComboBoxItem { Content = Text.Translate("Default configuration") };
            m_customItem = new ComboBoxItem { Content = Text.Translate("Choose configuration") };
            m_modeComboBox.Items.Add(m_defaultItem);
            m_modeComboBox.Items.Add(m_customItem);
            m_modeComboBox.SelectedItem = m_defaultItem;
            m_modeComboBox.Margin = new Thickness(5);
            m_configurationComboBox.Margin = new Thickness(5);
            m_modeComboBox.SelectionChanged += delegate (object sender, SelectionChangedEventArgs e) { Changed(); };
            m_configurationComboBox.SelectionChanged += delegate (object sender, SelectionChangedEventArgs e) { Changed(); };
            StackPanel panel = new StackPanel();
            panel.Children.Add(m_modeComboBox);
            panel.Children.Add(m_configurationComboBox);
            Content = panel;
            IsVisibleChanged += delegate (object sender, DependencyPropertyChangedEventArgs e)
            {
                if (IsVisible)
                {
                    m_configurationComboBox.ItemsSource = new List<string>(m_domain.Configurations);
                }
            };
        }

        public PageCompletedHandler NextCallback { get; set; }

        public ComboBox ModeComboBox
        {
            get { return m_modeComboBox; }
        }

        public ComboBoxItem CustomItem
        {
            get { return m_customItem; }
        }

        public bool HasValidInput
        {
            get { return m_configurationComboBox.SelectedIndex >= 0; }
        }

        public string SelectedMode
        {
            get { return m_modeComboBox.SelectedItem == m_customItem ? "Custom" : "Default"; }
        }

        public string SelectedName
        {
            get { return m_modeComboBox.SelectedItem == m_customItem && m_configurationComboBox.SelectedItem != null ? (string)m_configurationComboBox.SelectedItem : string.Empty; }
        }

        public int SelectedIndex
        {
            get { return m_modeComboBox.SelectedItem == m_customItem ? m_configurationComboBox.SelectedIndex : 0; }
        }

        public string StatusText
        {
            get { return Text.Translate("Choose the configuration to program."); }
        }

        private void Changed()
        {
            m_configurationComboBox.IsEnabled = m_modeComboBox.SelectedItem == m_customItem;
            MainWindow2 window = Window.GetWindow(this) as MainWindow2;
            if (window != null)
            {
                window.UpdateNavigationButtons();
            }
        }

        public void Reset()
        {
            m_modeComboBox.SelectedItem = m_defaultItem;
            m_configurationComboBox.SelectedIndex = -1;
        }
    }

    /// <summary>
    /// Options page: the project's items as a tree of check items; the checked ones are
    /// programmed.
    /// </summary>
    public class OptionsPanel : UserControl
    {
        private readonly ProgramDomain m_domain;
        private readonly TreeView m_tree = new TreeView();
        private TreeRoot m_root;

        public OptionsPanel(ProgramDomain domain)
        {
            m_domain = domain;
            m_tree.Margin = new Thickness(5);
            Content = m_tree;
            IsVisibleChanged += delegate (object sender, DependencyPropertyChangedEventArgs e)
            {
                if (IsVisible)
                {
                    Build();
                }
            };
        }

        private void Build()
        {
            ObservableCollection<TreeNodeBase> items = new ObservableCollection<TreeNodeBase>();
            if (m_domain.Project != null)
            {
                StaticCheckItem top = new StaticCheckItem(m_domain.Project.RootNode.Name);
                top.Children = Children(top, m_domain.Project.RootNode);
                items.Add(top);
            }
            m_root = new TreeRoot(items);
            m_tree.Items.Clear();
            foreach (TreeNodeBase item in items)
            {
                m_tree.Items.Add(View(item));
            }
        }

        private static ObservableCollection<TreeNodeBase> Children(TreeNodeBase parent, ItemNode node)
        {
            ObservableCollection<TreeNodeBase> children = new ObservableCollection<TreeNodeBase>();
            foreach (FilterElement element in node.Children)
            {
                ItemNode child = element as ItemNode;
                if (child == null)
                {
                    continue;
                }
                ModelCheckItem item = new ModelCheckItem(parent, new ItemModel(child));
                if (child.Children.Count > 0)
                {
                    item.Children = Children(item, child);
                }
                children.Add(item);
            }
            return children;
        }

        private static TreeViewItem View(TreeNodeBase node)
        {
            CheckBox box = new CheckBox { Content = node.Text, IsChecked = node.IsChecked, IsEnabled = !node.IsDisabled };
            box.Checked += delegate (object sender, RoutedEventArgs e) { node.IsChecked = true; };
            box.Unchecked += delegate (object sender, RoutedEventArgs e) { node.IsChecked = false; };
            TreeViewItem item = new TreeViewItem { Header = box, IsExpanded = true };
            item.Visibility = node.IsHidden ? Visibility.Collapsed : Visibility.Visible;
            if (node.Children != null)
            {
                foreach (TreeNodeBase child in node.Children)
                {
                    item.Items.Add(View(child));
                }
            }
            return item;
        }

        /// <summary>The checked items that program something; null before the tree is built.</summary>
        public List<ItemNode> SelectedRules
        {
            get
            {
                if (m_root == null || m_root.Items == null)
                {
                    return null;
                }
                List<ItemNode> rules = new List<ItemNode>();
                foreach (TreeNodeBase item in m_root.Items)
                {
                    Collect(item, rules);
                }
                return rules;
            }
        }

        private static void Collect(TreeNodeBase node, List<ItemNode> rules)
        {
            ModelCheckItem item = node as ModelCheckItem;
            if (item != null && item.IsChecked && item.Model.Node.Actions.Count > 0)
            {
                rules.Add(item.Model.Node);
            }
            if (node.Children != null)
            {
                foreach (TreeNodeBase child in node.Children)
                {
                    Collect(child, rules);
                }
            }
        }

        public string StatusText
        {
            get { return Text.Translate("Choose what to program."); }
        }

        public void Reset()
        {
            m_root = null;
            m_tree.Items.Clear();
        }
    }

    /// <summary>
    /// The event log as a list, of the chosen kind.
    /// </summary>
    public class EventReportWindow : Window
    {
        public enum ReportType
        {
            Errors,
            All
        }

        public EventReportWindow(Style style, object owner, System.Windows.Data.XmlDataProvider buildInfo, ReportType type, string title)
        {
            Title = title;
            Width = 600;
            Height = 400;
            TextBox text = new TextBox { IsReadOnly = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            text.Text = Dialogs.GetReport(true, true, type == ReportType.All, title);
            Content = text;
        }
    }

    /// <summary>
    /// Name and version of the program.
    /// </summary>
    public class AboutBox : Window
    {
        public AboutBox()
        {
            Title = Text.Translate("About");
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = AppInfo.GetProductName() + " " + AppInfo.GetVersion() });
            Button ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, Margin = new Thickness(0, 10, 0, 0) };
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
