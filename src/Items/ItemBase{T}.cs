/*
 * Makes each concrete item a singleton reachable through the static instance; the constructor
 * throws InvalidOperationException if a second object of the same type is ever made.
 */
using BepInEx.Configuration;
using RoR2;
using System;

namespace QualaRen.Items
{
    public abstract class ItemBase<T> : ItemBase where T : ItemBase<T>
    {
        public static T instance { get; private set; }

        public ItemBase()
        {
            if (instance != null) throw new InvalidOperationException("Singleton class \"" + typeof(T).Name + "\" inheriting ItemBase was instantiated twice");
            instance = this as T;
        }
    }
}
