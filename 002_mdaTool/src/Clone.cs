/*
 * Copies property values between objects of the same type by reflection, either one object or a
 * whole list or array at a time. For lists and arrays, each copy is made with the type's
 * parameterless constructor and then filled by CloneObjectWithRF.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace mdaTool
{
    public class Clone
    {
        public static void CloneObjectWithRF<T>(T source, T los)
        {
            // Only public properties with both a getter and a setter, found on the static type T
            // rather than the runtime type, are copied; values are assigned as they are, so
            // reference-type members end up shared between source and copy.
            var properties =
                typeof(T).GetProperties().Where(property => property.CanRead && property.CanWrite);

            foreach (var property in properties)
            {
                if (property.GetAccessors(true)[0].IsStatic)
                {
                    continue;
                }

                var value = property.GetValue(source, null);
                property.SetValue(los, value, null);
            }
        }

        public static List<T> CloneMultiObject<T>(List<T> sources)
        {
            if (sources == null)
            {
                throw new Exception("sources is null");
            }

            var copys = new List<T>();

            sources.ForEach(item =>
            {
                // T needs a public parameterless constructor, or Activator.CreateInstance throws.
                var copy = (T)Activator.CreateInstance(typeof(T));
                CloneObjectWithRF(item, copy);
                copys.Add(copy);
            });

            return copys;
        }

        public static T[] CloneMultiObject<T>(T[] sources) 
        {
            if (sources == null)
            {
                throw new Exception("sources is null");
            }

            var copys = new T[sources.Count()];

            for (var i = 0; i < sources.Count(); i++)
            {
                var copy = (T)Activator.CreateInstance(typeof(T));
                CloneObjectWithRF(sources[i], copy);
                copys[i] = copy;
            }

            return copys;
        }
    }
}
