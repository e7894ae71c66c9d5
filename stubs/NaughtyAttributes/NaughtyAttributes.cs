// Stand-in for the NaughtyAttributes inspector attributes: markers with no effect outside the editor.
using System;

namespace NaughtyAttributes
{
    public enum EConditionOperator { And, Or }
    public enum EButtonEnableMode { Always, Editor, Playmode }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public class ShowIfAttribute : Attribute
    {
        /// <summary>
        /// These constructors discard their arguments, unlike the library's attributes, which keep
        /// them for its editor drawers, so reflection finds nothing in them.
        /// </summary>
        public ShowIfAttribute(string condition) { }
        public ShowIfAttribute(string enumName, object enumValue) { }
        public ShowIfAttribute(EConditionOperator conditionOperator, params string[] conditions) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public class HideIfAttribute : Attribute
    {
        public HideIfAttribute(string condition) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public class AllowNestingAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class ShowAssetPreviewAttribute : Attribute { public ShowAssetPreviewAttribute(int width = 64, int height = 64) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class InfoBoxAttribute : Attribute { public InfoBoxAttribute(string text) { } }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always) { }
    }
}
