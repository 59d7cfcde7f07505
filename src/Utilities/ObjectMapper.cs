/*
 * Extension methods that copy public property values by reflection from any object onto a new or
 * existing instance of a destination type. A value is copied only when the destination has a
 * writable property with the same name whose type accepts the source property's type; all other
 * destination properties keep their values. The copy is shallow, so reference-typed values end up
 * shared between source and destination.
 */
using System.Reflection;
using mivalix.RenmeNex.App.Services;

namespace mivalix.RenmeNex.App.Utilities
{
    internal static class ObjectMapper
    {
        public static TDest MapTo<TDest>(this object source)
            where TDest : new()
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // The destination is built with its parameterless constructor before anything is
            // copied.
            var dest = new TDest();

            // Get only readable source properties that we can copy
            var sourceProps = source.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead);

            // Get only writable destination properties
            var destProps = typeof(TDest)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite);

            foreach (var destProp in destProps)
            {
                // Find matching source property by name and compatible type
                var sourceProp = sourceProps.FirstOrDefault(p =>
                    p.Name == destProp.Name &&
                    destProp.PropertyType.IsAssignableFrom(p.PropertyType));

                if (sourceProp != null)
                {
                    var value = sourceProp.GetValue(source);
                    destProp.SetValue(dest, value);
                }
            }

            return dest;
        }

        // Optional overload: map to an existing object instance
        public static void MapTo<TDest>(this object source, TDest dest)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (dest == null)
                throw new ArgumentNullException(nameof(dest));

            var sourceProps = source.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead);

            var destProps = typeof(TDest)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite);

            foreach (var destProp in destProps)
            {
                var sourceProp = sourceProps.FirstOrDefault(p =>
                    p.Name == destProp.Name &&
                    destProp.PropertyType.IsAssignableFrom(p.PropertyType));

                if (sourceProp != null)
                {
                    var value = sourceProp.GetValue(source);
                    destProp.SetValue(dest, value);
                }
            }
        }
    }
}
