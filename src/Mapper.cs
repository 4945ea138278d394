/*
 * Translates between model objects and Framework entities in both directions, driven by a MapHint
 * that pairs model properties with entity fields. The constructor resolves each hinted property to
 * an ICustomFieldInfo descriptor, builds one child Mapper per nested property, and collects the
 * allowed custom fields that no attribute-mapped property claims. Reading goes through
 * MapFromEntity, which fills mapped properties and then adds those leftover fields to the model's
 * CustomFields dictionary under lower-cased names. Writing goes through MapToEntity, which does
 * the reverse and gathers conversion failures into one ModelStateDictionary that is thrown as a
 * single ModelStateException. Child mappers are invoked by reflection with the same entity and,
 * when writing, share the parent's error dictionary and detail format.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web.Http.ModelBinding;
using Act.Framework;
using Act.Framework.Opportunities;
using Act.SDK.Mapping.Attributes;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.Exceptions;

namespace Act.SDK.Mapping
{
    /// <summary>
    /// A major framework component for SDK implementations, the <see cref="Mapper">Mapper</see> class provides a programmatic way to take serialized model representations and translate them to corresponding Framework entities and vice versa.
    /// </summary>
    public class Mapper : IFieldSource
    {
        /// <summary>
        /// Version given by the caller; GetAutoFormat compares it against defaultTransformVersion.
        /// </summary>
        private readonly double frameworkVersion;

        /// <summary>
        /// Threshold for automatic detail format: versions below 22.0 resolve to minimal, 22.0 and
        /// above to full.
        /// </summary>
        private readonly double defaultTransformVersion = 22.0;

        /// <summary>
        /// Creates a new <see cref="Mapper">Mapper</see>, given the map hint objects for it to follow, as well as information about the custom fields it might need to consider, if any.
        /// </summary>
        /// <param name="hint">A <see cref="MapHint">MapHint</see> instance</param>
        /// <param name="fieldDescriptors">A list of <see cref="ICustomFieldInfo">ICustomFieldInfo</see> objects, one for every known field</param>
        /// <param name="allowedCustomFields">A list of custom field names known to this map</param>
        /// <param name="version">The framework version the Mapper will consider for serialization purposes</param>
        public Mapper(MapHint hint,
                      List<ICustomFieldInfo> fieldDescriptors,
                      List<string> allowedCustomFields,
                      double version)
        {
            this.frameworkVersion = version;

            TypeMappedFrom   = hint.TypeMappedFrom;
            // TypeMappedFrom must be a generic type, because its first generic argument is taken
            // as the entity type. That type is used below to find computed properties that have no
            // descriptor.
            Type entityType  = TypeMappedFrom.GetGenericArguments()[0];

            // Null inputs are replaced with empty lists, so the loops below simply find no
            // matches.
            var descriptors  = fieldDescriptors ?? new List<ICustomFieldInfo>();
            var dbFields     = allowedCustomFields ?? new List<string>();

            TypeMappedTo     = hint.TypeMappedTo;
            Hints            = hint;

            //translate all property code references into their actual ICustomFieldInfo objects
            foreach(KeyValuePair<System.Reflection.PropertyInfo, Attributes.CustomFieldMap> field in Hints.CustomFieldMaps)
            {
                // Attribute-mapped properties match descriptors by exact, case-sensitive Name. A
                // property whose name has no descriptor is skipped and ends up in none of the
                // maps.
                var descriptor = descriptors.FirstOrDefault(f => f.Name == field.Value.CustomFieldName);

                if (descriptor == null)
                    continue;

                // The mode decides the directions: TwoWay lands in both direction maps, FromEntity
                // only in the read map, and ToEntity only in the write map.
                if (field.Value.Mode == Attributes.PropertyMode.TwoWay  ||
                    field.Value.Mode == Attributes.PropertyMode.FromEntity)
                        FromEntityCustomFields.Add(field.Key, descriptor);

                if (field.Value.Mode == Attributes.PropertyMode.TwoWay  ||
                    field.Value.Mode == Attributes.PropertyMode.ToEntity)
                        ToEntityCustomFields.Add(field.Key, descriptor);

                // Dictionary.Add throws if two hinted properties share a name, so model property
                // names must be unique within one hint.
                FieldMap.Add(field.Key.Name, descriptor);
            }

            //update FieldMap with computed custom fields from the target entity
            foreach (var field in Hints.DirectFromEntityProperties.Union(Hints.DirectToEntityProperties))
            {
                // Direct properties are matched case-insensitively, trying descriptor Name first,
                // then UniqueName, then the underlying Descriptor.Name. The first hit wins.
                var descriptor =
                    descriptors.FirstOrDefault(
                        f => f.Name.Equals(field.Value.Name,
                            StringComparison.OrdinalIgnoreCase)) ??
                    descriptors.FirstOrDefault(
                        f => f.UniqueName.Equals(field.Value.Name,
                            StringComparison.OrdinalIgnoreCase))??
                    descriptors.FirstOrDefault(f => f.Descriptor.Name.Equals(field.Value.Name, StringComparison.OrdinalIgnoreCase));

                // With no descriptor, the property is looked up case-insensitively on the entity
                // type itself and wrapped in a CustomFieldInfo. If that also fails, the property
                // is left out of FieldMap, and dbFields is left unchanged.
                if (descriptor == null)
                {
                    //try to find a match on the target entity itself
                    var computedDescriptor = TypeDescriptor.GetProperties(entityType).Find(field.Value.Name, true);
                    if (computedDescriptor != null)
                    {
                        FieldMap.Add(field.Key.Name, new CustomFieldInfo(computedDescriptor));
                    }
                    continue;
                }

                // After this, the matched descriptor's UniqueName is removed from dbFields, so a
                // field already bound to a direct property is not also emitted as a loose custom
                // field. When the caller passed a list, that removal changes the caller's list,
                // which the child mappers below also receive.
                FieldMap.Add(field.Key.Name, descriptor);

                //remove the custom field descriptor UniqueName from our dbFields list
                dbFields.Remove(descriptor.UniqueName);
            }

            //load child property maps
            foreach (var field in Hints.ChildProperties)
            {
                // Each nested property gets its own Mapper built from its own hint, using the same
                // descriptor lists and version. Construction therefore recurses as deep as the
                // hints nest.
                var childMapper = new Mapper(field.Value, fieldDescriptors, allowedCustomFields, frameworkVersion);
                ChildMaps.Add(field.Key, childMapper);
            }
            
            //iterate through all of our still needed custom fields to map them for serialization
            CustomFields = (from field in descriptors
                            where dbFields.Any(d => d == field.UniqueName)
                               && !FromEntityCustomFields.Values.Contains(field)
                               && !ToEntityCustomFields.Values.Contains(field)
                            select field).ToList();
        }

        /// <summary>
        /// Hint this mapper was built from. The single-argument constructor leaves it null.
        /// </summary>
        public MapHint Hints { get; protected set; }

        /// <summary>
        /// Builds an empty mapper carrying only the version. Hints and both mapped types stay null,
        /// and every map and list is empty, so the Map methods cannot run on it until those are
        /// set.
        /// </summary>
        public Mapper(double version)
        {
            frameworkVersion = version;
        }

        public Type TypeMappedFrom { get; protected set; }
        public Type TypeMappedTo { get; protected set; }

        /// <summary>
        /// Nested mappers keyed by the model property that holds the nested model. Get(navigation,
        /// name) reads a child's FieldMap through this dictionary.
        /// </summary>
        protected Dictionary<PropertyInfo, Mapper> ChildMaps = new Dictionary<PropertyInfo, Mapper>();

        /// <summary>
        /// Descriptors whose UniqueName is in the allowed list, is not claimed by a direct
        /// property, and is not attribute-mapped in either direction. MapFromEntity and MapToEntity
        /// move these through the model's CustomFields dictionary.
        /// </summary>
        protected List<ICustomFieldInfo> CustomFields = new List<ICustomFieldInfo>();

        /// <summary>
        /// Model property name to descriptor, filled by the constructor for every resolved property
        /// and extendable through AddFieldMap. Get(string) searches it first.
        /// </summary>
        protected Dictionary<string, ICustomFieldInfo> FieldMap = new Dictionary<string, ICustomFieldInfo>();

        /// <summary>
        /// Properties read from the entity by MapFromWithoutCustomFields: modes TwoWay and
        /// FromEntity.
        /// </summary>
        protected Dictionary<PropertyInfo, ICustomFieldInfo> FromEntityCustomFields = new Dictionary<PropertyInfo, ICustomFieldInfo>();

        /// <summary>
        /// Properties written to the entity by MapToWithoutCustomFields: modes TwoWay and ToEntity.
        /// </summary>
        protected Dictionary<PropertyInfo, ICustomFieldInfo> ToEntityCustomFields = new Dictionary<PropertyInfo, ICustomFieldInfo>();

        /// <summary>
        /// Logs a field key name key/value pair, almost as if the *Mapper* had been configured with that particular custom field.
        /// </summary>
        public void AddFieldMap(string key, ICustomFieldInfo value)
        {
            // An existing key is kept and the new value ignored, so repeated calls never replace
            // or throw. The key check is case-sensitive, unlike Get(string).
            if (!FieldMap.Keys.Contains(key))
                FieldMap.Add(key, value);
        }

        /// <summary>
        /// Coerces a given object to a conversion type, regardless of the direction of that conversion.  If the conversion isn't possible, the object will be returned, whatever it still was.
        /// </summary>
        /// <param name="value">The object to be converted</param>
        /// <param name="conversion">The type intended be harbored by the passed object</param>
        /// <returns>A converted object</returns>
        public static Object ChangeType(Object value, Type conversion)
        {
            Type t = conversion;

            // Nullable targets unwrap to their underlying type: null returns null right away, and
            // "5" for int? converts as int to 5.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (value == null)
                    return null;

                t = Nullable.GetUnderlyingType(t);
            }
            else if (t.IsEnum && value is string)
            {
                // An enum target with a string value is parsed by name through Enum.Parse, which
                // throws on an unknown name rather than falling back. Other values for an enum
                // target go to Convert.ChangeType below.
                return Enum.Parse(t, value.ToString());
            }

            try
            {
                return System.Convert.ChangeType(value, t);
            }
            catch
            {
                // A failed conversion returns the input unchanged, so callers may get back a value
                // of the wrong type. The failure then surfaces only when that value is assigned.
                return value;
            }
        }

        /// <summary>
        /// Coerces a given object to a type
        /// </summary>
        /// <typeparam name="T">The type intended to be harbored by the passed object</typeparam>
        /// <param name="value">The object to be converted</param>
        /// <returns>A converted object</returns>
        public static T ChangeType<T>(object value)
        {
            // Same Nullable unwrapping as the non-generic overload, but with no enum parsing and
            // no catch, so a failed conversion or the final cast throws to the caller.
            var t = typeof(T);

            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (value == null)
                {
                    return default(T);
                }

                t = Nullable.GetUnderlyingType(t);
            }

            return (T)System.Convert.ChangeType(value, t);
        }

        /// <summary>
        /// Adjusts a value before ChangeType for the few pairs that Convert cannot handle well.
        /// Every other value passes through unchanged.
        /// </summary>
        private object FormatToTypeBeforeConversion(object value, Type source, Type target)
        {
            if (source == typeof (DateTime) && target == typeof (string) && value != null)
            {
                // DateTime to string is written as year-month-day, "T", hours:minutes:seconds,
                // then the UTC offset, e.g. "+02:00".
                return String.Format("{0:yyyy-MM-ddTHH:mm:sszzz}", System.Convert.ToDateTime(value));
            }
            else if (source == typeof (string) && target == typeof (DateTime) && value != null && String.IsNullOrWhiteSpace(value.ToString()))
            {
                // A blank or whitespace string headed for a DateTime becomes null. Callers then
                // store null instead of failing to parse.
                return null;
            }
            else if (target == typeof (OpportunityStatus?))
            {
                // Null is treated as 0 and parsed into OpportunityStatus, so a missing status
                // becomes the enum member with value 0. A name or a numeric string both parse.
                if (value == null)
                    value = 0;
                value = System.Enum.Parse(typeof(OpportunityStatus), value.ToString());
            }

            return value;
        }

        /// <summary>
        /// Looks up a field of a nested model by its property name. Indexing ChildMaps throws
        /// KeyNotFoundException when the navigation property has no child mapper.
        /// </summary>
        public virtual ICustomFieldInfo Get(PropertyInfo navigation, string name)
        {
            var navigationMap = ChildMaps[navigation].FieldMap;

            // The key match here is exact and case-sensitive, unlike the top-level Get(string).
            if (navigationMap != null && navigationMap.ContainsKey(name))
                return navigationMap[name];

            return null;
        }

        public virtual ICustomFieldInfo Get(string name)
        {
            // Case-insensitive match on FieldMap keys first, then on the Name of the leftover
            // CustomFields. For example, "edited" finds a key "Edited". Null when neither matches.
            return (from key in FieldMap.Keys
                    where string.Compare(key, name, StringComparison.OrdinalIgnoreCase) == 0
                    select key).Select(field => FieldMap[field]).FirstOrDefault()
                        ??
                   CustomFields.FirstOrDefault(field => string.Compare(field.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Performs a one way transformation (serialization) from a given Framework entity byte-form, reading data points from it to fill properties of what would become a *Model* class instance.
        /// </summary>
        /// <typeparam name="TModel">The type of *Model* class, into which the data from the given entity will be serialized</typeparam>
        /// <typeparam name="TEntity">The type of the Framework entity being navigated</typeparam>
        /// <typeparam name="TMutableType">The type of the Framework mutable declared by the given entity, into which its computed custom fields lead</typeparam>
        /// <param name="entity">A concrete instance of a Framework entity used to source data from</param>
        /// <param name="mapTo">An optional, already instanced *Model* object whose properties should be filled in using data from the entity, all custom fields are considered for serialization</param>
        /// <returns>The given *Model* instance or a new one of the same type declared in place of the *TModel* template type parameter</returns>
        public TModel MapFromEntity<TModel, TEntity, TMutableType>(TEntity entity, TModel mapTo = null)
            where TModel : ModelWithCustomFields<TModel>
            where TEntity : BaseFrameworkMutableEntity<TMutableType>
            where TMutableType : class
        {
            // Mapped properties and child models are filled first with the auto detail format. The
            // loop below then adds only the leftover custom fields.
            TModel model = MapFromWithoutCustomFields<TModel, TEntity, TMutableType>(entity, mapTo);

            foreach (ICustomFieldInfo descriptor in CustomFields)
            {
                // Keys are lower-cased descriptor names. MapToEntity looks values up with the same
                // lower-casing, so a round trip finds them again.
                var kvp = new KeyValuePair<string, object>(descriptor.Name.ToLower(), descriptor.GetValue(entity.Value));
                
                // Keys already in the dictionary keep their value, so entries put in a supplied
                // mapTo instance are not overwritten.
                if (model.CustomFields.ContainsKey(kvp.Key)) continue;

                model.CustomFields.Add(kvp);
            }

            return model;
        }

        /// <summary>
        /// Resolves auto to a concrete format from the version, e.g. 21.0 gives minimal and 22.0
        /// gives full. Any explicit format is returned as given.
        /// </summary>
        DetailFormats GetAutoFormat(DetailFormats format)
        {
            if (format == DetailFormats.auto)
            {
                format = frameworkVersion < defaultTransformVersion
                    ? DetailFormats.minimal
                    : DetailFormats.full;
            }
            return format;
        }

        /// <summary>
        /// Fills a model from an entity using only attribute-mapped fields, direct properties and
        /// child mappers. The model type must equal TypeMappedTo exactly, while the entity type may
        /// be TypeMappedFrom or any type assignable to it.
        /// </summary>
        public TModel MapFromWithoutCustomFields<TModel, TEntity, TMutableType>(TEntity entity, TModel mapTo = null, DetailFormats format = DetailFormats.auto)
            where TModel : class
            where TEntity : BaseFrameworkMutableEntity<TMutableType>
            where TMutableType : class
        {
            Type entityType = typeof(TEntity), modelType = typeof(TModel);

            if (modelType != TypeMappedTo)
                throw new ArgumentException(
                    string.Format("Mapper invoked to produce an invalid model of type '{0}', expected model of type '{1}'",
                        typeof(TModel).Name,
                        TypeMappedTo.Name));

            if (entityType != TypeMappedFrom && !TypeMappedFrom.IsAssignableFrom(entityType))
                throw new ArgumentException(
                    string.Format("Mapper invoked to read an invalid entity of type '{0}', expected entity of type '{1}'",
                        entityType,
                        TypeMappedFrom.Name));

            // When mapTo is given, that instance is filled in place and returned. Otherwise a new
            // model is created through its parameterless constructor.
            var model = mapTo ?? Activator.CreateInstance<TModel>();
            
            // Models may declare a non-public instance property named Transform that receives the
            // resolved detail format. Models without it are filled the same way.
            var transformProp = model.GetType().GetProperty("Transform", BindingFlags.NonPublic | BindingFlags.Instance);
            if (transformProp != null)
            {
                transformProp.SetValue(model, GetAutoFormat(format));
            }

            foreach (var field in FromEntityCustomFields)
            {
                object value = field.Value.GetValue(entity.Value);

                // A null source sets value-type properties to their default, such as 0 or false,
                // and clears reference properties to null.
                if (value == null)
                    field.Key.SetValue(model, field.Key.PropertyType.IsValueType 
                                            ? Activator.CreateInstance(field.Key.PropertyType) 
                                            : null);
                else
                {
                    // On a type mismatch the value is first adjusted (for example DateTime to a
                    // formatted string) and then converted. Because ChangeType returns the input
                    // on failure, SetValue can still throw here, and nothing in this method
                    // catches it.
                    if (field.Key.PropertyType != field.Value.PropertyType)
                    {
                        value = FormatToTypeBeforeConversion(value, field.Value.PropertyType, field.Key.PropertyType);
                        field.Key.SetValue(model, ChangeType(value, field.Key.PropertyType));
                    }
                    else
                    {
                        field.Key.SetValue(model, value);
                    }
                }
            }

            // Direct properties are converted without the pre-formatting step, so a DateTime going
            // to a string property uses Convert's default text.
            foreach (var property in Hints.DirectFromEntityProperties)
            {
                object value = property.Value.GetValue(entity.Value);

                if (property.Key.PropertyType != property.Value.PropertyType)
                {
                    property.Key.SetValue(model, ChangeType(value, property.Key.PropertyType));
                }
                else
                {
                    property.Key.SetValue(model, value);
                }
            }

            //check nested patches
            foreach (var childMapper in ChildMaps)
            {
                // The generic arguments are the child's model type, its entity type and that
                // entity type's first generic argument, matching the order TModel, TEntity,
                // TMutableType.
                var method = childMapper.Value.GetType().GetMethod("MapFromWithoutCustomFields").MakeGenericMethod(new Type[] {
                    childMapper.Value.TypeMappedTo, childMapper.Value.TypeMappedFrom, childMapper.Value.TypeMappedFrom.GetGenericArguments().First()
                });

                // With no entity, reference-typed child properties are cleared instead of mapped.
                // Value-typed ones fall through to the invocation.
                if (entity == null && !childMapper.Key.PropertyType.IsValueType)
                {
                    childMapper.Key.SetValue(model, null);
                    continue;
                }
                
                // The child receives the same entity, not a sub-object, plus a null mapTo and the
                // parent's format. Each call therefore creates a fresh child model.
                object composite = method.Invoke(childMapper.Value, new object[] { entity, null, format });
                childMapper.Key.SetValue(model, composite);
            }

            return model;
        }

        /// <summary>
        /// Writes a model into the entity. Property and custom-field errors go to one dictionary,
        /// so the caller gets every invalid field in a single ModelStateException and not just the
        /// first failure.
        /// </summary>
        public TEntity MapToEntity<TModel, TEntity, TMutableType>(TModel model, TEntity entity, bool @partial = false)
            where TModel : ModelWithCustomFields<TModel>
            where TEntity : BaseFrameworkMutableEntity<TMutableType>
            where TMutableType : class
        {
            ModelStateDictionary modelErrors = new ModelStateDictionary();

            // The errors dictionary is passed in, so this call collects failures but does not
            // throw. Throwing is left to the checks below.
            MapToWithoutCustomFields<TModel, TEntity, TMutableType>(model, entity, @partial, modelErrors);

            // A null dictionary means no custom fields were sent, so only the validation errors
            // from the property pass are thrown.
            if (model.CustomFields == null)
            {
                if (modelErrors.Count > 0)
                    throw new ModelStateException("Model validation exceptions") { ModelState = modelErrors };
                return entity;
            }

            foreach (var field in CustomFields)
            {
                // Full updates write every leftover custom field; partial updates write only those
                // the request supplied.
                bool isPatchedProperty = true;
                if (@partial)
                {
                    // In a partial update only keys present in the request are written. Like the
                    // value lookup below, this match uses the lower-cased name, which matches how
                    // MapFromEntity writes keys.
                    isPatchedProperty = model.CustomFields.Keys.Contains(field.Name.ToLower());
                }

                // Read-only fields are skipped silently and never reported as errors.
                if (field.Descriptor.IsReadOnly)
                    continue;

                if (!isPatchedProperty)
                    continue;

                var value = model.CustomFields.Where(c => c.Key == field.Name.ToLower()).Select(c => c.Value).FirstOrDefault();
                // For fields that reject null, a missing value falls back to the field's default
                // and then to the entity's current value. For example, an absent key keeps what
                // the entity already holds.
                value = !field.AcceptsNull ? value ?? field.GetDefault ?? field.GetValue(entity.Value) : value;

                try
                {
                    // String, DateTime and TimeSpan fields are set without ChangeType. A string
                    // sent for a DateTime field reaches SetValue as a string, and any failure
                    // lands in the catch.
                    if (field.PropertyType == typeof (string) || field.PropertyType == typeof(DateTime) || field.PropertyType == typeof(TimeSpan))
                    {
                        field.SetValue(entity.Value, value);
                    }
                    else
                    {
                        field.SetValue(entity.Value, value != null ? ChangeType(value, field.PropertyType) : null);
                    }
                }
                catch (Exception ex)
                {
                    string exceptionMessage = ex.Message.ToLower().Replace("  ", " ");
                    // Each failure is recorded under the field's name, and the loop goes on, so
                    // later fields are still written.
                    modelErrors.AddModelError(field.Name, string.Format("Invalid Custom Field: does not accept the value '{0}' : {1}", value, exceptionMessage));
                }
            }

            if (modelErrors.Count > 0)
            {
                throw new ModelStateException("Model validation exceptions") { ModelState = modelErrors };
            }

            return entity;
        }

        /// <summary>
        /// Writes attribute-mapped and direct properties, then child models, into the entity. When
        /// modelErrors is null, the method owns a fresh dictionary and throws at the end. When a
        /// dictionary is supplied, errors are only added to it and the caller decides.
        /// </summary>
        public TEntity MapToWithoutCustomFields<TModel, TEntity, TMutableType>(TModel model,
                                                                               TEntity entity,
                                                                               bool @partial = false,
                                                                               ModelStateDictionary modelErrors = null, DetailFormats format = DetailFormats.auto)
            where TModel : class
            where TEntity : BaseFrameworkMutableEntity<TMutableType>
            where TMutableType : class
        {
            bool throwException = false;
            Type entityType = typeof(TEntity);

            if (modelErrors == null)
            {
                modelErrors = new ModelStateDictionary();
                throwException = true;
            }

            // Same type rules as MapFromWithoutCustomFields: exact model type, entity type equal
            // to or assignable to TypeMappedFrom.
            if (typeof(TModel) != TypeMappedTo)
                throw new ArgumentException(
                    string.Format("Mapper invoked to produce an invalid model of type '{0}', expected model of type '{1}'",
                        typeof(TModel).Name,
                        TypeMappedTo.Name));

            if (entityType != TypeMappedFrom && !TypeMappedFrom.IsAssignableFrom(entityType))
                throw new ArgumentException(
                    string.Format("Mapper invoked to read an invalid enitty of type '{0}', expected entity of type '{1}'",
                        typeof(TEntity).Name,
                        TypeMappedFrom.Name));

            var transformProp = model.GetType().GetProperty("Transform", BindingFlags.NonPublic | BindingFlags.Instance);
            if (transformProp != null)
            {
                transformProp.SetValue(model, GetAutoFormat(format));
            }

            // The model must implement IDelta, or this cast throws InvalidCastException. Partial
            // updates rely on its ChangedProperties list.
            var delta = (IDelta)model;
            foreach (var field in ToEntityCustomFields)
            {
                bool isPatchedProperty = true;
                if (@partial)
                {
                    // Partial updates match on the model property name, not the custom field name.
                    isPatchedProperty = delta.ChangedProperties.Contains(field.Key.Name);
                }

                if (field.Value.Descriptor.IsReadOnly)
                    continue;

                if (!isPatchedProperty)
                    continue;
                
                var value = field.Key.GetValue(model);
                // Same fallback for null-rejecting fields as in MapToEntity: model value, then the
                // field default, then the entity's current value.
                value = !field.Value.AcceptsNull ? value ?? field.Value.GetDefault ?? field.Value.GetValue(entity.Value) : value;
                
                try
                {
                    // Pre-formatting runs in the write direction too, so a blank string for a
                    // DateTime field becomes null and is stored as null.
                    value = FormatToTypeBeforeConversion(value, field.Key.PropertyType, field.Value.PropertyType);
                    field.Value.SetValue(entity.Value, value != null ? ChangeType(value, field.Value.PropertyType) : null);
                }
                catch (Exception ex)
                {
                    // Failures are recorded under the model property name, and processing moves on
                    // to the next field.
                    AddModelValidationError(field.Key.Name, value, ex, modelErrors);
                }
            }

            foreach (var property in Hints.DirectToEntityProperties)
            {
                if (@partial && !delta.ChangedProperties.Contains(property.Key.Name))
                    continue;

                var modelValue = property.Key.GetValue(model);
                var entityValue = property.Value.GetValue(entity.Value);

                try
                {
                    // Mismatched types go through conversion, with extra handling for enum-typed
                    // entity properties. Matching types are assigned directly in the else branch.
                    if (property.Key.PropertyType != property.Value.PropertyType)
                    {
                        if (modelValue == null)
                        {
                            // A null model value resets value-type entity properties to their
                            // default. Reference properties are cleared only if they currently
                            // hold something, which avoids a needless write.
                            if (property.Value.PropertyType.IsValueType)
                            {
                                property.Value.SetValue(entity.Value, Activator.CreateInstance(property.Value.PropertyType));
                            }
                            else
                            {
                                if (entityValue != null)
                                {
                                    property.Value.SetValue<object>(entity.Value, null);
                                }
                            }
                        }
                        else
                        {
                            // Conversion uses the non-throwing ChangeType, so an unconvertible
                            // value reaches SetValue unchanged and any exception is caught as a
                            // validation error.
                            var convertedValue = ChangeType(modelValue, property.Value.PropertyType);
                            if (entityValue != convertedValue)
                            {
                                if (property.Value.PropertyType.IsEnum)
                                {
                                    // The entity value's runtime type, unwrapped from Nullable,
                                    // decides how an enum target is written.
                                    var type = entityValue.GetType();
                                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                                    {
                                        NullableConverter nullableConverter = new NullableConverter(type);
                                        type = nullableConverter.UnderlyingType;
                                    }

                                    if (type.IsEnum)
                                    {
                                        // An enum value is written only when the property is
                                        // settable and the value is a defined member or null.
                                        // Other values are dropped without an error.
                                        if (property.Value.HasSetMethod && type == property.Value.PropertyType)
                                        {
                                            //Enum Is Defined In Desk or convertedValue is Null
                                            if (Enum.IsDefined(type, convertedValue) || convertedValue == null)
                                            {
                                                property.Value.SetValue(entity.Value, convertedValue);
                                            }
                                        }
                                    }
                                    else if (type == typeof (string))
                                    {
                                        // When the current value is a string, the converted enum
                                        // is stored by its name text.
                                        property.Value.SetValue(entity.Value, convertedValue != null ? convertedValue.ToString() : null);
                                    }
                                    else
                                    {
                                        // Any other current type receives the enum's integer
                                        // value.
                                        property.Value.SetValue(entity.Value, Convert.ToInt32(convertedValue));
                                    }
                                }
                                else
                                {
                                    property.Value.SetValue(entity.Value, convertedValue);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (modelValue == null)
                        {
                            // A null model value is written as the default of TModel, which for a
                            // class model type is null.
                            property.Value.SetValue(entity.Value, default(TModel));
                        }
                        else if (entityValue != modelValue)
                        {
                            property.Value.SetValue(entity.Value, modelValue);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AddModelValidationError(property.Key.Name, modelValue, ex, modelErrors);
                }
            }

            //check nested contracts
            foreach (var childMapper in ChildMaps)
            {
                // Child writers are built the same way as the child readers in
                // MapFromWithoutCustomFields. They get the same entity, partial flag, errors
                // dictionary and format.
                var method = childMapper.Value.GetType().GetMethod("MapToWithoutCustomFields").MakeGenericMethod(new Type[] {
                    childMapper.Value.TypeMappedTo, childMapper.Value.TypeMappedFrom, childMapper.Value.TypeMappedFrom.GetGenericArguments().First()
                });

                var childModel = childMapper.Key.GetValue(model);

                // A null child model is skipped, so an absent nested object leaves the entity's
                // related fields untouched.
                if (childModel != null)
                {
                    method.Invoke(childMapper.Value, new object[] { childModel, entity, @partial, modelErrors, format });
                }
            }

            // Only the call that created the dictionary throws. Nested and MapToEntity-driven
            // calls return with their errors left in the shared dictionary.
            if (throwException && modelErrors.Count > 0)
            {
                throw new ModelStateException("Model validation exceptions") { ModelState = modelErrors };
            }

            return entity;
        }

        /// <summary>
        /// Formats one validation message: the message is lower-cased and each pair of spaces
        /// becomes one, so four spaces end up as two.
        /// </summary>
        private static void AddModelValidationError(string fieldName, object modelValue, Exception exception, ModelStateDictionary modelErrors)
        {
            string exceptionMessage = exception.Message.ToLower().Replace("  ", " ");
            var targetInvocationException = exception as TargetInvocationException;
            // Setters called through reflection wrap their failures in TargetInvocationException.
            // When the inner exception comes from a namespace starting with "Act.Framework", its
            // message is shown in place of the generic wrapper text.
            if (targetInvocationException != null
                && targetInvocationException.InnerException != null
                && targetInvocationException.InnerException.GetType().Namespace != null
                && targetInvocationException.InnerException.GetType().Namespace.StartsWith("Act.Framework"))
            {
                exceptionMessage = targetInvocationException.InnerException.Message.ToLower().Replace("  ", " ");
            }

            modelErrors.AddModelError(fieldName, string.Format("Invalid Field: '{0}' : {1}", modelValue, exceptionMessage));
        }
    }

    /// <summary>
    /// Base for models that carry both mapped properties and a free-form CustomFields dictionary.
    /// The audit properties below are only read from the entity, never written back.
    /// </summary>
    public class ModelWithCustomFields<TModel> : DeltaBase<TModel>
    {
        public ModelWithCustomFields()
        {
            // The dictionary starts empty, so MapFromEntity can add to it right away. MapToEntity
            // treats a null dictionary, such as one replaced during deserialization, as "no custom
            // fields sent".
            CustomFields = new Dictionary<string, object>();
        }

        /// <summary>
        /// Dictionary values are serialized through DictionaryValueToStringConverter.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(DictionaryValueToStringConverter))]
        public IDictionary<string, object> CustomFields { get; set; }

        [CustomFieldMap("CREATE_DATE", PropertyMode.FromEntity, false)]
        public DateTime Created { get; set; }

        private DateTime? edited;

        [CustomFieldMap("EDIT_DATE", PropertyMode.FromEntity, false)]
        public DateTime? Edited
        {
            // DateTime.MinValue and DateTime.MaxValue are treated as "never edited" and read back
            // as null. Any other stored value, including null, is returned as is.
            get { return (edited == DateTime.MinValue || edited == DateTime.MaxValue) ? null : edited; }
            set { edited = value; }
        }

        [CustomFieldMap("EDITUSERNAME", PropertyMode.FromEntity, false)]
        public string EditedBy { get; set; }

        /// <summary>
        /// Marked obsolete but still filled from the entity like the other audit fields.
        /// </summary>
        [Obsolete]
        [CustomFieldMap("CREATEUSERNAME", PropertyMode.FromEntity, false)]
        public string RecordOwner { get; set; }

        [CustomFieldMap("MANAGERUSERNAME", PropertyMode.FromEntity, false)]
        public string RecordManager { get; set; }
    }
}
