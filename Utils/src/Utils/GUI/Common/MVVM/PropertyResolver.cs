using System;
using System.Linq.Expressions;

namespace Utils.GUI.Common.MVVM
{
    /// <summary>
    /// Gives the name of the property that an expression such as () => Foo.Bar reads.
    /// </summary>
    public static class PropertyResolver
    {
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            Expression body = property.Body;
            // A value-type property read as object comes wrapped in a conversion.
            if (body is UnaryExpression unary)
                body = unary.Operand;
            MemberExpression member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression does not read a property.", "property");
            return member.Member.Name;
        }
    }
}
