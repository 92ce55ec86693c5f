/*
 * Plain data holders for a tree grid bound to XML. One class records a breakpoint or cursor mark
 * on a grid node, and another pairs a schema node with a reference node and an insert mode. Two
 * event-argument classes let a handler refuse marking or editing of a node. None of these classes
 * does any work beyond storing values, and each setter replaces its field without checks. The step
 * and script item indices start at -1 in both the mark entry and the marking arguments.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using Agilent.JALTERIX.Utilities.UI.Helpers;

namespace Agilent.JALTERIX.Utilities.UI {
	#region Enumerants

	public class CheckedNodeEntry {
		public enum CheckedNodeType {
			BreakPoint,
			Cursor
		}

		private CheckedNodeType _CheckedNodeType;
		private XmlNode _XmlNode;
		private TreeGridNode _TreeGridNode;
		private int _TreeGridNodeRowIndex;
		private int _ScriptItemIndex = 0;
		private int _StepIndex = 0;

		public CheckedNodeEntry (CheckedNodeType nodeType, XmlNode xmlNode, TreeGridNode treeGridNode) { 
			_TreeGridNode = treeGridNode;
			_XmlNode = xmlNode;
			_CheckedNodeType = nodeType;
			// The row index is copied from the grid node once, here; it is a plain int, so it does
			// not follow the node if its row later changes, unless RowIndex is set again.
			_TreeGridNodeRowIndex = _TreeGridNode.RowIndex;
			// Both indices become -1, replacing the 0 from the field initializers, so a new entry
			// never reports 0 until a caller assigns one.
			_StepIndex = -1;
			_ScriptItemIndex = -1;
		}

		public TreeGridNode TreeGridNode {
			get { return _TreeGridNode; }
			set { _TreeGridNode = value; }
		}

		public int RowIndex {
			get { return _TreeGridNodeRowIndex; }
			set { _TreeGridNodeRowIndex = value; }
		}

		public XmlNode XmlNode {
			get { return _XmlNode; }
			set { _XmlNode = value; }
		}

		public CheckedNodeType NodeType {
			get { return _CheckedNodeType; }
			set { _CheckedNodeType = value; } 
		}

		public int StepIndex {
			get { return _StepIndex; }
			set { _StepIndex = value; }
		}

		public int ScriptItemIndex {
			get { return _ScriptItemIndex; }
			set { _ScriptItemIndex = value; }
		}
	}

	class InsertNodeType {

		public enum InsertType {
			Child,
			Sibling,
			ChoiceChild
		}

		private XmlNode _XsdNode;
		private XmlNode _InsertReferenceNode;
		private InsertType _InsertType;

		/// <summary>
		/// The three values are stored exactly as passed; InsertMode chooses child, sibling or
		/// choice-child placement relative to InsertReferenceNode.
		/// </summary>
		public InsertNodeType (XmlNode xsdNode, XmlNode refNode, InsertType insertType) { 
			_XsdNode = xsdNode;
			_InsertReferenceNode = refNode;
			_InsertType = insertType;
		}

		public InsertType InsertMode {
			get { return _InsertType; }
			set { _InsertType = value; } 
		}			

		public XmlNode InsertReferenceNode {
			get { return _InsertReferenceNode; }
			set { _InsertReferenceNode = value; } 
		}		

		public XmlNode XsdNode{
			get { return _XsdNode; }
			set { _XsdNode = value; } 
		}
	}

	#endregion Enumerants

	#region Event Args
	public class AllowMarkingEventArgs : System.EventArgs {
		private bool _AllowMarking;
		private bool _Adding;
		private TreeGridNode _MarkedNode;
		private int _StepIndex = 0;
		private int _ScriptItemIndex = 0;

		public AllowMarkingEventArgs(TreeGridNode markedNode, bool add){
			_MarkedNode = markedNode;
			_AllowMarking = true; // By default we allow it
			_Adding = add;
			// As in the mark entry, the indices start at -1 rather than the initializer's 0.
			_StepIndex = -1;
			_ScriptItemIndex = -1;
		}

		public TreeGridNode MarkedNode {
			get { return _MarkedNode; }
			set { _MarkedNode = value; } 
		}

		public bool AllowMarking{
			get{ return _AllowMarking; }
			set{ _AllowMarking = value; }
		}

		public bool Adding{
			get{ return _Adding; }
			set{ _Adding = value; }
		}

		public int ScriptItemIndex {
			get { return _ScriptItemIndex; }
			set { _ScriptItemIndex = value; }
		}

		public int StepIndex {
			get { return _StepIndex; }
			set { _StepIndex = value; }
		}
	}

	public class AllowEditingEventArgs : System.EventArgs {
		private TreeGridNode _EditingNode;
		private bool _AllowEditing;

		public AllowEditingEventArgs(TreeGridNode editingNode){
			_EditingNode = editingNode;
			// A handler can set AllowEditing to false to refuse the edit of EditingNode.
			_AllowEditing = true; // By default we allow it
		}

		public  bool AllowEditing{
			get{ return _AllowEditing; }
			set{ _AllowEditing = value; }
		}

		public TreeGridNode EditingNode{
			get{ return _EditingNode; }
			set{ _EditingNode = value; }
		}
	}
	#endregion
}
