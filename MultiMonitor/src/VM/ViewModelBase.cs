/*
 * Abstract view-model base whose subclasses share one static Strings instance as Texts.
 */
using Utils.GUI.Common.MVVM;
using MultiMonitor.Resources;

namespace MultiMonitor.VM
{
	public abstract class ViewModelBase : ModelBase
	{
		protected ViewModelBase()
		{
			
		}
		protected static readonly IStrings Texts = new Strings();
	}
}
