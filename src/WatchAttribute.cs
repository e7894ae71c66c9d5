/*
 * Empty marker attribute allowed on any target, applied to fields elsewhere.
 */
using System;

[AttributeUsage(AttributeTargets.All)]
public class WatchAttribute : Attribute { }
