/*
 * Tree nodes: JsTree nests child nodes in a list, while JsTreeParent refers to its parent by a
 * string and only flags whether children exist.
 */
using System.Collections.Generic;

namespace Components.Models
{
    public class JsTree : JsTreeBase
    {
        public List<JsTree> children { get; set; }

        public JsTree() : base()
        {
            children = new List<JsTree>();
        }
    }

    public class JsTreeParent : JsTreeBase
    {
        public string parent { get; set; }
        public bool children { get; set; }
    }
}
