/*
 * Serializable record of a menu item name, function name, toggle flag and object.
 */
using UnityEngine;
 using System;
 
 [Serializable]
 public class DebugToggleItem {
     public string menuItemName;
     public string function;
     public bool toggle;
     public GameObject objectParam;
 }
