/*
 * Searches an object graph depth-first for the first item of type T that the predicate accepts,
 * and records the chain of items that led to it. The public overload creates a visited set that
 * compares by reference and passes it to the recursive private overload. That overload tests each
 * item, then reads every public instance property whose type is enumerable and searches its value
 * in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DevComponents.WPF.Controls
{
   public class TreeDataTraversalHelper
   {
      /// <summary>
      /// On a match, path receives the matching item first and then each ancestor as the recursion
      /// unwinds. Popping therefore yields the outermost ancestor first and the match last. When
      /// nothing matches, default(T) is returned and path is left unchanged.
      /// </summary>
      public T FindItemInTree<T>(IEnumerable root, Predicate<T> itemMatch, ref Stack path)
      {
         return FindItemInTree(root, itemMatch, ref path, new HashSet<object>(new ReferenceComparer()));
      }

      private T FindItemInTree<T>(IEnumerable root, Predicate<T> itemMatch, ref Stack path, HashSet<object> visited)
      {
         foreach (var item in root)
         {
            if (item is T)
            {
               T treeItem = (T)item;
               if (itemMatch(treeItem))
               {
                  path.Push(treeItem);
                  return treeItem;
               }
            }


            // Every public enumerable property is searched, including ones that are not child
            // collections; an item already visited is not searched again, so self-referencing
            // data does not recurse without end.
            if (!visited.Add(item))
               continue;

            PropertyInfo[] props = item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (var prop in props)
            {
               if (IsEnumerable(prop.PropertyType))
               {
                  var children = prop.GetValue(item, null) as IEnumerable;
                  if (children != null)
                  {
                     T result = FindItemInTree(children, itemMatch, ref path, visited);

                     if (result != null)
                     {
                        path.Push(item);

                        return result;
                     }
                  }
               }
            }
         }

         return default(T);
      }

      private bool IsEnumerable(System.Type type)
      {
         return (type != typeof(string) &&
                  (typeof(IEnumerable).IsAssignableFrom(type)
              || typeof(System.Collections.Generic.IEnumerable<>).IsAssignableFrom(type)));

      }

      /// <summary>
      /// Compares by object identity, so items that override Equals or GetHashCode are still
      /// tracked one instance at a time.
      /// </summary>
      private sealed class ReferenceComparer : IEqualityComparer<object>
      {
         public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
         public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
      }
   }
}
