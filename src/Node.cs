/*
 * Writes a cc.Node scene object as JSON text, one line per list entry, into a list of lines at a
 * given position. Each node gets a fresh identifier when it is constructed, made from a new GUID
 * through CocosID.ConvertGuidToStringID. Its parent and components are referenced by numeric
 * __id__ values, which the caller must supply to match the order of objects in the surrounding
 * array. The caller also decides through bLastNode whether a comma follows the object.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace syleVel
{
    public class Node
    {
        // Fields
        private string m_name;
        /// <summary>
        /// Index of the parent object, written as the "__id__" inside "_parent".
        /// </summary>
        private uint m_parentID;
        private string m_ID;
        /// <summary>
        /// Indices of component objects. Null and empty are both written as an empty array.
        /// </summary>
        private List<uint> m_componentIDs;

        // Properties
        public uint ParentID
        {
            get { return m_parentID; }
            set { m_parentID = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public List<uint> ComponentID
        {
            get { return m_componentIDs; }
            set { m_componentIDs = value; }
        }

        /// <summary>
        /// The component list is stored as passed, not copied, so later changes to it show up in
        /// Write.
        /// </summary>
        public Node(string name, uint parentID, List<uint> componentIDs)
        {
            m_name = name;
            m_parentID = parentID;
            m_ID = CocosID.ConvertGuidToStringID(Guid.NewGuid());
            m_componentIDs = componentIDs;
        }

        /// <summary>
        /// Each Insert places a line at pos and then advances pos. Lines therefore come out in
        /// order, and pos ends just past the object, ready for the next writer to continue there.
        /// </summary>
        public void Write(ref List<string> lines, ref int pos ,ref CocosOptions options, bool bLastNode)
        {
            // This function only writes a basic cc.Node class

            lines.Insert(pos++, "  {");
            lines.Insert(pos++, "    \"__type__\": \"cc.Node\",");
            lines.Insert(pos++, "    \"_name\": \"" + m_name + "\",");
            lines.Insert(pos++, "    \"_objFlags\": 0,");

            lines.Insert(pos++, "    \"_parent\": {");
            lines.Insert(pos++,  "      \"__id__\": " + m_parentID.ToString());
            lines.Insert(pos++, "    },");

            lines.Insert(pos++, "    \"_children\": [],");
            lines.Insert(pos++, "    \"_active\": true,");
            lines.Insert(pos++, "    \"_level\": 1,");

            if ((m_componentIDs == null) || (m_componentIDs.Count == 0))
            {
                // Add the _components
                lines.Insert(pos++, "    \"_components\": [],");
            }
            else
            {
                // Add the _components
                lines.Insert(pos++, "    \"_components\": [");

                // Each component becomes {"__id__": n}. Only the last one drops its trailing comma
                // so the array stays valid JSON; for example, IDs 3 and 5 give "}," after 3 and
                // "}" after 5.
                for (int i = 0; i < m_componentIDs.Count; i++)
                {
                    lines.Insert(pos++, "       {");
                    lines.Insert(pos++,  "         \"__id__\": " + m_componentIDs[i].ToString());

                    if (i == m_componentIDs.Count - 1)
                        lines.Insert(pos++, "       }");
                    else
                        lines.Insert(pos++, "       },");
                }

                // The array's closing bracket keeps a comma because _prefab follows it.
                lines.Insert(pos++, "     ],");
            }

            // Fixed defaults follow: full opacity, white color, zero size, anchor (0.5, 0.5),
            // origin position, unit scale, and identity rotation with w = 1.
            lines.Insert(pos++, "    \"_prefab\": null,");
            lines.Insert(pos++, "    \"_opacity\": 255,");
            lines.Insert(pos++, "    \"_color\": {");
            lines.Insert(pos++, "      \"__type__\": \"cc.Color\",");
            lines.Insert(pos++, "      \"r\": 255,");
            lines.Insert(pos++, "      \"g\": 255,");
            lines.Insert(pos++, "      \"b\": 255,");
            lines.Insert(pos++, "      \"a\": 255");
            lines.Insert(pos++, "    },");

            lines.Insert(pos++, "    \"_contentsize\": {");
            lines.Insert(pos++, "      \"__type__\": \"cc.Size\",");
            lines.Insert(pos++, "      \"width\": 0,");
            lines.Insert(pos++, "      \"height\": 0");
            lines.Insert(pos++, "    },");
            lines.Insert(pos++, "    \"_anchorpoint\": {");
            lines.Insert(pos++, "      \"__type__\": \"cc.Vec2\",");
            lines.Insert(pos++, "      \"x\": 0.5,");
            lines.Insert(pos++, "      \"y\": 0.5");
            lines.Insert(pos++, "    },");
            lines.Insert(pos++, "    \"_position\": {");
            lines.Insert(pos++, "      \"__type__\": \"cc.Vec3\",");
            lines.Insert(pos++, "      \"x\": 0,");
            lines.Insert(pos++, "      \"y\": 0,");
            lines.Insert(pos++, "      \"z\": 0");
            lines.Insert(pos++, "    },");
            lines.Insert(pos++, "    \"_scale\": {");
            lines.Insert(pos++, "      \"__type__\": \"cc.Vec3\",");
            lines.Insert(pos++, "      \"x\": 1,");
            lines.Insert(pos++, "      \"y\": 1,");
            lines.Insert(pos++, "      \"z\": 1");
            lines.Insert(pos++, "    },");
            lines.Insert(pos++, "    \"_quat\": {");
            lines.Insert(pos++, "      \"__type__\": \"cc.Quat\",");
            lines.Insert(pos++, "      \"x\": 0,");
            lines.Insert(pos++, "      \"y\": 0,");
            lines.Insert(pos++, "      \"z\": 0,");
            lines.Insert(pos++, "      \"w\": 1");
            lines.Insert(pos++, "    },");
            lines.Insert(pos++, "    \"_skewX\": 0,");
            lines.Insert(pos++, "    \"_skewY\": 0,");
            lines.Insert(pos++, "    \"_zIndex\": 0,");
            lines.Insert(pos++, "    \"_is3DNode\": false,");
            lines.Insert(pos++, "    \"groupIndex\": 0,");
            // _id is the last property, so it carries no trailing comma.
            lines.Insert(pos++, "    \"_id\": \"" + m_ID + "\"");

            // Only the last object in the enclosing array may omit the comma after its closing
            // brace.
            if (bLastNode)
                lines.Insert(pos++, "  }");
            else
                lines.Insert(pos++, "  },");
        }
    }
}
