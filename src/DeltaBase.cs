/*
 * Base for partial-update models that records which properties have been set. A subclass passes a
 * lambda such as m => m.Name; the method raises PropertyChanged and adds the name to a set that
 * ChangedProperties returns directly, hidden from JSON and data contract serialization.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Act.SDK.Mapping
{
    public abstract class DeltaBase<TModel> : IDelta, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        readonly HashSet<string> _changedProperties;

        protected DeltaBase()
        {
            _changedProperties = new HashSet<string>();
        }

        [JsonIgnore]
        [IgnoreDataMember]
        public IEnumerable<string> ChangedProperties
        {
            get { return _changedProperties; }
        }

        protected virtual void NotifyPropertyChanged<TResult>(Expression<Func<TModel, TResult>> property)
        {
            // A lambda whose body is not a plain member access throws InvalidCastException here.
            string propName = ((MemberExpression)property.Body).Member.Name;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
            if (!_changedProperties.Contains(propName))
            {
                _changedProperties.Add(propName);
            }
        }
    }
}
