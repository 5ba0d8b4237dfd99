using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Drives
{
	public class UpdaterWindow : Window, IComponentConnector
	{
		internal ListView listView;
		public UpdaterWindow(DCT.Updater.UpdaterViewVM viewModel)
		{
			this.InitializeComponent();
			this.DataContext = viewModel;
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this.contentLoaded)
			{
				return;
			}
			this.contentLoaded = true;
			Uri resourceLocator = new Uri(StringPool.ReadString(92481), UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			int num = connectionId;
			if (num != 28)
			{
				this.contentLoaded = true;
				return;
			}
			this.listView = (ListView)target;
		}
		private bool contentLoaded;
	}
}
