namespace Torritix.QuickConnect.UI.UICommon.MVVMCommon
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;

    /// <summary>
    /// Watches one object's PropertyChanged and calls the handlers registered for the changed
    /// property's name with the object. A null or empty name (all properties changed) calls every
    /// handler.
    /// </summary>
    public class PropertyObserver<TPropertySource> where TPropertySource : INotifyPropertyChanged
    {
        private readonly TPropertySource _source;
        private readonly Dictionary<string, Action<TPropertySource>> _handlers = new Dictionary<string, Action<TPropertySource>>();

        public PropertyObserver(TPropertySource propertySource)
        {
            if (propertySource == null)
            {
                throw new ArgumentNullException("propertySource");
            }
            _source = propertySource;
            _source.PropertyChanged += OnPropertyChanged;
        }

        public PropertyObserver<TPropertySource> RegisterHandler(string propertyName, Action<TPropertySource> handler)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("propertyName is null or empty", "propertyName");
            }
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }
            _handlers[propertyName] = handler;
            return this;
        }

        public PropertyObserver<TPropertySource> RegisterHandler(Expression<Func<TPropertySource, object>> expression, Action<TPropertySource> handler)
        {
            return RegisterHandler(GetPropertyName(expression), handler);
        }

        private static string GetPropertyName(Expression<Func<TPropertySource, object>> expression)
        {
            Expression body = expression.Body;
            // Value-type properties arrive boxed: m => m.Modified is Convert(m.Modified).
            if (body is UnaryExpression)
            {
                body = ((UnaryExpression)body).Operand;
            }
            MemberExpression member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property, e.g. m => m.Name", "expression");
            }
            return member.Member.Name;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                foreach (Action<TPropertySource> handler in new List<Action<TPropertySource>>(_handlers.Values))
                {
                    handler(_source);
                }
            }
            else
            {
                Action<TPropertySource> handler;
                if (_handlers.TryGetValue(e.PropertyName, out handler))
                {
                    handler(_source);
                }
            }
        }
    }
}
