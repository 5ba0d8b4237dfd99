/*
 * Base for classes that report property changes through INotifyPropertyChanged. The property name
 * is given either as a string or as a lambda such as () => Count, whose member name is read from
 * the expression tree.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace App.Drives
{
	public abstract class ObservableBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			// Nothing is raised when no handler is attached.
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected void RaisePropertyChangedFor<T>(Expression<Func<T>> propertyExpression)
		{
			this.RaisePropertyChanged(GetMemberName(propertyExpression));
		}

		protected string GetMemberName<T>(Expression<Func<T>> propertyExpression)
		{
			LambdaExpression lambdaExpression = (LambdaExpression)propertyExpression;
			MemberExpression memberExpression;
			// When the property type differs from T, as with an int property read as object, the
			// lambda wraps the access in a Convert node, which is unwrapped here. A body that is
			// not a member access throws InvalidCastException.
			if (lambdaExpression.Body is UnaryExpression)
			{
				UnaryExpression unaryExpression = (UnaryExpression)lambdaExpression.Body;
				memberExpression = (MemberExpression)unaryExpression.Operand;
			}
			else
			{
				memberExpression = (MemberExpression)lambdaExpression.Body;
			}
			return memberExpression.Member.Name;
		}

		/// <summary>
		/// Static twin of GetMemberName, for callers without an instance.
		/// </summary>
		public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
		{
			LambdaExpression lambdaExpression = (LambdaExpression)propertyExpression;
			MemberExpression memberExpression;
			if (lambdaExpression.Body is UnaryExpression)
			{
				UnaryExpression unaryExpression = (UnaryExpression)lambdaExpression.Body;
				memberExpression = (MemberExpression)unaryExpression.Operand;
			}
			else
			{
				memberExpression = (MemberExpression)lambdaExpression.Body;
			}
			return memberExpression.Member.Name;
		}
	}
}
