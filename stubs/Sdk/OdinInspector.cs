// Stand-in for Sirenix Odin Inspector's attributes (editor plugin, not available here); they have no effect.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    public enum ButtonSizes { Large }
    public enum TitleAlignments { Left }
    public enum InfoMessageType { Info }
    public enum ObjectFieldAlignment { Left }

    /// <summary>
    /// These attributes ignore their arguments and keep nothing, whereas Odin's store them in
    /// fields that its editor reads.
    /// </summary>
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute() { }
        public ButtonAttribute(ButtonSizes buttonSize) { }
        public ButtonAttribute(string name) { }
    }

    public class ButtonGroupAttribute : Attribute
    {
        public ButtonGroupAttribute(string group = "_DefaultGroup", float order = 0) { }
    }

    public class FoldoutGroupAttribute : Attribute
    {
        public FoldoutGroupAttribute(string groupName, float order = 0) { }
    }

    public class HorizontalGroupAttribute : Attribute
    {
        public HorizontalGroupAttribute(string group, float width = 0, int marginLeft = 0, int marginRight = 0, float order = 0) { }
    }

    public class InfoBoxAttribute : Attribute
    {
        public InfoBoxAttribute(string message, InfoMessageType infoMessageType = InfoMessageType.Info, string visibleIfMemberName = null) { }
    }

    public class LabelTextAttribute : Attribute
    {
        public LabelTextAttribute(string text) { }
    }

    public class LabelWidthAttribute : Attribute
    {
        public LabelWidthAttribute(float width) { }
    }

    public class PreviewFieldAttribute : Attribute
    {
        public ObjectFieldAlignment Alignment;
    }

    public class TitleAttribute : Attribute
    {
        public TitleAttribute(string title, string subtitle = null, TitleAlignments titleAlignment = TitleAlignments.Left, bool horizontalLine = true, bool bold = true) { }
    }

    public class TitleGroupAttribute : Attribute
    {
        public TitleGroupAttribute(string title, string subtitle = null, TitleAlignments alignment = TitleAlignments.Left, bool horizontalLine = true, bool boldTitle = true, bool indent = false, float order = 0) { }
    }

    public class ValueDropdownAttribute : Attribute
    {
        public ValueDropdownAttribute(string memberName) { }
    }

    /// <summary>
    /// Odin's ValueDropdownList&lt;T&gt; holds ValueDropdownItem&lt;T&gt; entries with display text
    /// and offers Add(text, value); this one is a plain List&lt;T&gt;.
    /// </summary>
    public class ValueDropdownList<T> : List<T> { }
}
