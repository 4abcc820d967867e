/*
 * Turns a string into the enum member of type T that has that name.
 */
using System;
using UnityEngine;

namespace CoreLogCollector.DataModel.Util
{
    public static class EnumUtil<T>
    {
        public static T Parse(string s)
        {
            return (T)Enum.Parse(typeof(T), s);
        }
    }
}
