/*
 * Raises PropertyChanged for derived objects in three ways: by a name string, by a property
 * lambda, or through Set. Set assigns a backing field only when the value differs and then
 * notifies with the calling member's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace alroVel
{
    /// <summary>
    /// Base of objects that report property changes through INotifyPropertyChanged.
    /// </summary>
    public class dravivioPropertyChangeNotificator : dravivioEventRaiser, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<TProp>(Expression<Func<TProp>> property)
        {
            // A value-type property read through a lambda typed to object arrives wrapped in a
            // conversion node, so the member is then taken from its operand.
            var member = property.Body as MemberExpression;
            if (member == null && property.Body is UnaryExpression u)
                member = u.Operand as MemberExpression;
            // A body that is no member access gives a null name, which still raises
            // PropertyChanged.
            OnPropertyChanged(member != null ? member.Member.Name : null);
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged when the value differs; returns true on change.
        /// </summary>
        protected bool Set<TProp>(ref TProp field, TProp value, [CallerMemberName] string propertyName = null)
        {
            // Uses default equality, so setting an equal value returns false and raises nothing.
            if (EqualityComparer<TProp>.Default.Equals(field, value))
                return false;
            field = value;
            // The field is assigned before the event, so handlers read the new value.
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
