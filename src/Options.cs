/*
 * Base exporter settings: export path, editor path and a run-after-export flag. Write adds
 * attributes to an element the subclass has already opened, and Read takes them from the same
 * node. EditorPath is neither written nor read.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace syleVel {
	public abstract class Options {
		private string m_exportPath = "";
		private string m_editorPath = "";
		private bool m_bRunEditorAfterExport = true;

		public string ExportPath {
			get { return m_exportPath; }
			set { m_exportPath = value; }
		}

		public string EditorPath {
			get { return m_editorPath; }
			set { m_editorPath = value; }
		}

		public bool RunEditorAfterExport {
			get { return m_bRunEditorAfterExport; }
			set { m_bRunEditorAfterExport = value; }
		}
	
		public virtual void Write(ref XmlTextWriter writer) {
			writer.WriteAttributeString("Path", m_exportPath);
			writer.WriteAttributeString("RunEditorAfterExport", m_bRunEditorAfterExport.ToString());
		}

		public virtual void Read(XmlNode node) {
			// Both attributes must exist on the node, or reading Value throws.
			m_exportPath = node.Attributes["Path"].Value;
			m_bRunEditorAfterExport = Convert.ToBoolean(node.Attributes["RunEditorAfterExport"].Value);
		}
	}
}
