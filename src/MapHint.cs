/*
 * Collects the mapping between a model type T and a framework wrapper type U around V: model
 * properties that copy into the entity, copy out of it, map to custom fields, or nest a child
 * MapHint. The concrete class stores these in mutable dictionaries and exposes them through the
 * abstract base's read-only properties. Callers add entries through the Add methods and then call
 * FinishInit, after which further additions are silently dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Act.Framework;
using Act.SDK.Mapping.Attributes;

namespace Act.SDK.Mapping
{
    internal class MapHint<T, U, V> : MapHint where U : BaseFrameworkMutableEntity<V> where V : class
    {
        /// <summary>
        /// Set by FinishInit; each Add method checks it and does nothing once it is true.
        /// </summary>
        protected bool finalized = false;
        /// <summary>
        /// Each dictionary is also wrapped by a read-only view in the constructor, and because the
        /// views wrap rather than copy, entries added later show up through them.
        /// </summary>
        public Dictionary<PropertyInfo, PropertyResolver> directToEntityProperties = new Dictionary<PropertyInfo, PropertyResolver>();
        public Dictionary<PropertyInfo, PropertyResolver> directFromEntityProperties = new Dictionary<PropertyInfo, PropertyResolver>();
        public Dictionary<PropertyInfo, CustomFieldMap> customFieldMaps = new Dictionary<PropertyInfo, CustomFieldMap>();
        public Dictionary<PropertyInfo, MapHint> childProperties = new Dictionary<PropertyInfo, MapHint>();

        public MapHint(RecordType? recordType, PropertyInfo managerProperty)
        {
            DirectFromEntityProperties = new ReadOnlyDictionary<PropertyInfo, PropertyResolver>(directFromEntityProperties);
            CustomFieldMaps = new ReadOnlyDictionary<PropertyInfo, CustomFieldMap>(customFieldMaps);
            DirectToEntityProperties = new ReadOnlyDictionary<PropertyInfo, PropertyResolver>(directToEntityProperties);
            ChildProperties = new ReadOnlyDictionary<PropertyInfo, MapHint>(childProperties);
            // TypeMappedFrom is the wrapper type U, not the wrapped V; TypeMappedTo is the model
            // type T.
            TypeMappedFrom = typeof(U);
            TypeMappedTo = typeof(T);
            RecordType = recordType;
            FrameworkCollectionProperty = managerProperty;
        }

        public override void AddFromEntityProperty(PropertyInfo modelProperty, PropertyResolver entityProperty)
        {
            if (!finalized)
            {
                // Dictionary.Add throws ArgumentException if the model property was already added
                // in this direction.
                directFromEntityProperties.Add(modelProperty, entityProperty);
            }
        }

        public override void AddToEntityProperty(PropertyInfo modelProperty, PropertyResolver entityProperty)
        {
            if (!finalized)
            {
                directToEntityProperties.Add(modelProperty, entityProperty);
            }
        }

        /// <summary>
        /// Adds the to-entity entry first, so a duplicate there throws before the from-entity entry
        /// is added, while a duplicate only in the from direction leaves the new to-entity entry in
        /// place.
        /// </summary>
        public override void AddTwoWayProperty(PropertyInfo modelProperty, PropertyResolver entityProperty)
        {
            if (!finalized)
            {
                AddToEntityProperty(modelProperty, entityProperty);
                AddFromEntityProperty(modelProperty, entityProperty);
            }
        }

        public override void AddCustomFieldProperty(PropertyInfo modelProperty, CustomFieldMap mapInfo)
        {
            if (!finalized)
            {
                customFieldMaps.Add(modelProperty, mapInfo);
            }
        }

        /// <summary>
        /// The child hint is stored as given; nothing here checks its own finalized state or its
        /// types.
        /// </summary>
        public override void AddChildProperty(PropertyInfo modelProperty, MapHint mapper)
        {
            if (!finalized)
            {
                childProperties.Add(modelProperty, mapper);
            }
        }

        /// <summary>
        /// Calling it again has no effect, and nothing in this class returns it to accepting
        /// entries.
        /// </summary>
        public override void FinishInit()
        {
            if (!finalized)
            {
                finalized = true;
            }
        }
    }

    /// <summary>
    /// Abstract class for representing a structure of mapping
    /// </summary>
    public abstract class MapHint
    {
        /// <summary>
        /// Concrete classes decide how entries are stored and when they are refused; MapHint&lt;T,
        /// U, V&gt; drops them after FinishInit.
        /// </summary>
        public abstract void AddToEntityProperty(PropertyInfo modelProperty, PropertyResolver entityProperty);

        public abstract void AddFromEntityProperty(PropertyInfo modelProperty, PropertyResolver entityProperty);

        public abstract void AddTwoWayProperty(PropertyInfo modelProperty, PropertyResolver entityProperty);

        public abstract void AddCustomFieldProperty(PropertyInfo modelProperty, CustomFieldMap mapInfo);

        public abstract void AddChildProperty(PropertyInfo modelProperty, MapHint mapper);

        public abstract void FinishInit();

        /// <summary>
        /// Child property info
        /// </summary>
        public virtual ReadOnlyDictionary<PropertyInfo, MapHint> ChildProperties { get; protected set; }

        /// <summary>
        /// Direct property info to Act! Entity Property
        /// </summary>
        public virtual ReadOnlyDictionary<PropertyInfo, PropertyResolver> DirectToEntityProperties { get; protected set; }

        /// <summary>
        /// Direct property info from Act! Entity Property
        /// </summary>
        public virtual ReadOnlyDictionary<PropertyInfo, PropertyResolver> DirectFromEntityProperties { get; protected set; }

        /// <summary>
        /// Act! CustomField properties
        /// </summary>
        public virtual ReadOnlyDictionary<PropertyInfo, CustomFieldMap> CustomFieldMaps { get; protected set; }

        /// <summary>
        /// Type from which this is mapping
        /// </summary>
        public virtual Type TypeMappedFrom { get; protected set; }

        /// <summary>
        /// Type to which this is mapping
        /// </summary>
        public virtual Type TypeMappedTo { get; protected set; }

        /// <summary>
        /// Type of Act! Entity being used
        /// </summary>
        public virtual RecordType? RecordType { get; protected set; }

        /// <summary>
        /// Act! Entity Collection property for this Entity type
        /// </summary>
        public virtual PropertyInfo FrameworkCollectionProperty { get; protected set; }
    }
}
