using System.Collections.Generic;

namespace Components.Models
{
    /// <summary>
    /// Fields of a jsTree node shared by the nested (JsTree) and flat (JsTreeParent) forms.
    /// </summary>
    public class JsTreeBase
    {
        public string id { get; set; }
        public string text { get; set; }
        public string icon { get; set; }
        public object data { get; set; }
        public JsTreeState state { get; set; }
        public Dictionary<string, string> li_attr { get; set; }

        public JsTreeBase()
        {
        }
    }

    /// <summary>
    /// jsTree node state.
    /// </summary>
    public class JsTreeState
    {
        public bool opened { get; set; }
        public bool selected { get; set; }
        public bool disabled { get; set; }
    }
}
