/*
 * Builds one MapHint for each type that carries FromSDKEntityAttribute, searching every assembly
 * that references this library, and exposes the hints read-only through Types. CreateHint sorts
 * each public instance property of a model in a fixed order. A CustomFieldMap attribute wins
 * first. Next, an IDelta-typed property that lacks MappingIgnoreChild becomes a child, whose hint
 * is built recursively against the parent's entity type. Otherwise, a same-named entity property
 * maps two-way when it has a public setter and from the entity only when it does not. Properties
 * that match none of these stay unmapped, and FinishInit runs only after all the others have been
 * added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Act.Framework.MutableEntities;
using Act.SDK.Mapping.Attributes;

namespace Act.SDK.Mapping
{
    /// <summary>
    /// Builds a <see cref="MapHint" /> for every class marked with <see cref="FromSDKEntityAttribute" />
    /// in the loaded assemblies that reference this library.
    /// </summary>
    public class NeededMapProvider : INeededMapProvider
    {
        public NeededMapProvider()
        {
            string libraryName = typeof(NeededMapProvider).Assembly.FriendlyName();
            var types = new Dictionary<Type, MapHint>();

            // Only assemblies already loaded at construction are searched; Types never changes
            // afterwards.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()
                         .Where(a => a.GetReferencedAssemblies().Any(r => r.FriendlyName() == libraryName)))
            {
                foreach (var type in assembly.GetTypes())
                {
                    var attribute = type.GetCustomAttribute<FromSDKEntityAttribute>();
                    if (attribute != null)
                    {
                        types.Add(type, CreateHint(type, attribute));
                    }
                }
            }

            Types = new ReadOnlyDictionary<Type, MapHint>(types);
        }

        public ReadOnlyDictionary<Type, MapHint> Types { get; private set; }

        private static MapHint CreateHint(Type modelType, FromSDKEntityAttribute attribute)
        {
            Type entityType = attribute.MutableEntityType;
            // A MutableEntity subclass gets FrameworkMutableEntity<T>, and any other type gets
            // FrameworkEntity<T>; for example, Contact gives FrameworkMutableEntity<Contact> and
            // CriteriaColumn gives FrameworkEntity<CriteriaColumn>.
            Type wrapperType = (typeof(MutableEntity).IsAssignableFrom(entityType) ? typeof(FrameworkMutableEntity<>) : typeof(FrameworkEntity<>)).MakeGenericType(entityType);
            // The hint is generic over model, wrapper and entity, and the two arguments must match
            // its constructor's order.
            var hint = (MapHint)Activator.CreateInstance(typeof(MapHint<,,>).MakeGenericType(modelType, wrapperType, entityType),
                                                         attribute.RecordType, attribute.MutableEntityManagerProperty);

            foreach (var property in modelType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var customFieldMap = property.GetCustomAttribute<CustomFieldMap>();
                // The lookup is by exact, case-sensitive name among public properties, and it is
                // used only when neither earlier branch applies.
                var entityProperty = entityType.GetProperty(property.Name);

                if (customFieldMap != null)
                {
                    // A CustomFieldMap takes precedence even when the entity has a property of the
                    // same name.
                    hint.AddCustomFieldProperty(property, customFieldMap);
                }
                else if (typeof(IDelta).IsAssignableFrom(property.PropertyType) && property.GetCustomAttribute<MappingIgnoreChild>() == null)
                {
                    // A child model is read from and written to its parent's entity.
                    var childAttribute = property.PropertyType.GetCustomAttribute<FromSDKEntityAttribute>() ?? new FromSDKEntityAttribute(entityType);
                    // This runs for a child's own attribute too, so its hint always targets the
                    // parent's entity; MapperTests expect Employer's hint to be mapped from
                    // FrameworkMutableEntity<Contact>.
                    childAttribute.SetType(entityType);
                    hint.AddChildProperty(property, CreateHint(property.PropertyType, childAttribute));
                }
                else if (entityProperty != null)
                {
                    var resolver = new PropertyResolver(entityProperty);
                    // A two-way property ends up in both the from-entity and the to-entity sets;
                    // MapperTests list FullName in both and ID, with its private setter, only in
                    // the first.
                    if (resolver.HasSetMethod)
                        hint.AddTwoWayProperty(property, resolver);
                    else
                        hint.AddFromEntityProperty(property, resolver);
                }
            }

            // This must come after every Add call above.
            hint.FinishInit();
            return hint;
        }
    }
}
