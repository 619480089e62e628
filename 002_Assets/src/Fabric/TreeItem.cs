using UnityEngine;
using System;
using System.Xml;
using System.Text;
using System.Reflection;
using System.Collections.Generic;

//Taking the name from SceneGraph, the hierarchy-based data structure which this class can be used to
//simulate. Could maybe use a better name.
public class TreeItem {
	public enum CreationMode { None, Create, CreateIfNotExist, Force }
	private static char HALT = 'H'; //tells TreeItem.doSave in setDoSave() not to make the item save [changed when setting/clearing bools]
	private static char SKIP = 'S'; //so TreeItem will not save [changed in configure items]
	private static char FORCE = 'F'; //forces save in setDoSave() even when not isDirty [changed every gameTime]
	private static char WRITE_IF_CHANGED = 'W'; //default
	
	private int _idHash;
	private string _id = "unnamedTreeItem";
	public string id {
		set {
			_id = value;
			_idHash = _id.GetHashCode();
		}
	}
	
	public string getId() {
		return _id;
	}
	
	public bool IdEquals(string id) {
		// Equality is by string hash only, so two distinct ids whose hashes collide compare equal
		// here and in every lookup below.
		return _idHash == id.GetHashCode();
	}
	
	public bool IdEquals(int idHash) {
		return _idHash == idHash;
	}
	
	public int IdHash {
		get { return _idHash; }
	}
	
	private Value _val;
	public Value Value {
		get { return _val; }
	}
	
	public TreeItem() {
		_val = new Value();
		
		//find all methods which accept a TreeItem and add them to Value.methods
		foreach (MethodInfo method in GetType().GetMethods()) {
			ParameterInfo[] p = method.GetParameters();
			// Only parameters typed exactly as TreeItem match, not subclasses; dispatchEvent later
			// picks from these by method name.
			if (p.Length == 1 && p[0].ParameterType.ToString() == "TreeItem") Value.Methods.Add(method);
		}
	}
	
	public char saveRule = WRITE_IF_CHANGED;
	public TreeItem parent;
	public TreeItem RootParent {
		get { return findRootParent(); }
	}
	
	private string _updateMethodName = string.Empty;
	public string updateMethodName {
		get { return _updateMethodName; }
		set { setUpdateMethod(value); }
	}
	
	public bool doSave;
	public bool doBubbleSort = true;
	private List<UpdatePair> updateMethods;
	public bool isAttribute;
	public int useCount;
	public int levelAccumulator;
	private static Dictionary<string, int> gc;
	private LinkedList<TreeItem> _items = new LinkedList<TreeItem>();
	/// <summary>
	/// Indexed by (int)XmlOverlayType, so the order has to follow that enum.
	/// </summary>
	private string[] overlayTypeNames = new string[]{string.Empty, "merge", "add", "override"};
	public IEnumerable<TreeItem> items { get { return _items; } }
	public int numItems { get { return _items.Count; } }
	
	private void setUpdateMethod(string methodName) {
		_updateMethodName = methodName;
		if (string.IsNullOrEmpty(_updateMethodName)) {
			removeUpdateMethod();
			return;
		}
		
		foreach(MethodInfo method in GetType().GetMethods()) {
			// Every public overload with this name is registered on the current root.
			if (method.Name == updateMethodName) addUpdateMethod(method);
		}
	}
	
	private void addUpdateMethod(MethodInfo method) {
		if (RootParent.updateMethods == null) RootParent.updateMethods = new List<UpdatePair>();
		RootParent.updateMethods.Add(new UpdatePair(this, method));
	}
	
	private void removeUpdateMethod() {
		List<UpdatePair> pairs = RootParent.updateMethods;
		for(int i = 0; i < pairs.Count; i++) {
			// Only the first pair for this item is removed.
			if (pairs[i].itemToUpdate == this) {
				RootParent.updateMethods.RemoveAt(i);
				return;
			}
		}
	}
	
	//override this function and initialize after calling base.init()
	public virtual void init() { 
		LinkedListNode<TreeItem> current = _items.First;
		bool bubbleSave = doBubbleSort;
		// Children can look items up during init; disabling reordering keeps current.Next valid
		// while the list is walked. Only this item's flag is changed.
		doBubbleSort = false;
		while(current != null) {
			current.Value.init();
			current = current.Next;
		}
		doBubbleSort = bubbleSave;
	}
	
	//reversing paths
	private Stack<string> StackUp(string path) {
		string[] ids = path.Split(new char[]{'.'});
		int i = ids.Length;
		Stack<string> pathStack = new Stack<string>(i);
		while (i > 0) pathStack.Push(ids[--i]);
		return pathStack;
	}
	
	public TreeItem getItem(string path) {
		return getItemInternal(StackUp(path), false, "TreeItem", 0);
	}
	
	public TreeItem getItem(string path, CreationMode create) {
		if (create == CreationMode.None) return getItemInternal(StackUp(path), false, "TreeItem", 0);
		else return createItemInternal(StackUp(path), create, false, "TreeItem", 0);
	}
	
	public TreeItem getItem(string path, CreationMode create, bool doRemove) {
		if (create == CreationMode.None) return getItemInternal(StackUp(path), doRemove, "TreeItem", 0);
		else return createItemInternal(StackUp(path), create, doRemove, "TreeItem", 0);
	}
	
	public TreeItem getItem(string path, CreationMode create, bool doRemove, string type) {
		if (create == CreationMode.None) return getItemInternal(StackUp(path), doRemove, type, 0);
		else return createItemInternal(StackUp(path), create, doRemove, type, 0);
	}
	
	//write getItem with a String arg to take care of all the reverisng and popping where necesary
	public TreeItem getItemInternal(Stack<string> path, bool doRemove, string type, int level) {
		if (path.Count == 0) {
			// The item at the end of the path is detached from its parent, so doRemove on a root,
			// whose parent is null, throws.
			if (doRemove) parent.removeItem(this);
			return this;
		} else {
			LinkedListNode<TreeItem> sLinkedListNode = null;
			LinkedListNode<TreeItem> lLinkedListNode = _items.First;
			int idHash = path.Peek().GetHashCode();
			while(lLinkedListNode != null) {
				TreeItem item = lLinkedListNode.Value;
				if (item.IdEquals(idHash)) {
					item.useCount++;
					item.levelAccumulator = level;
					// A matched child that is now used more often than its predecessor swaps one
					// place forward, so frequently fetched ids drift to the front of the list.
					if (doBubbleSort && sLinkedListNode != null && item.useCount > sLinkedListNode.Value.useCount) {
						_items.Remove(lLinkedListNode);
						_items.AddBefore(sLinkedListNode, lLinkedListNode);
					}
					path.Pop();
					return item.getItemInternal(path, doRemove, type, level); //recusive get next in path
				}
				// level counts siblings skipped across every depth of the walk, and each matched
				// item records the total reached so far.
				level++;
				sLinkedListNode = lLinkedListNode;
				lLinkedListNode = lLinkedListNode.Next;
			}
			// Any missing segment ends the lookup with null; nothing is created.
			return null;
		}
	}
	
	//write createItem with a String arg to take care of all the reverisng and popping where necesary
	public TreeItem createItemInternal(Stack<string> path, CreationMode create, bool doRemove, string type, int level) {
		if (path.Count == 0) {
			if (doRemove) parent.removeItem(this);
			return this;
		} else {
			// Existing children are searched only for CreateIfNotExist, or for Create before the
			// last segment; with Create the last segment is always a new item, so sibling ids can
			// repeat, and Force never searches.
			if ((create != CreationMode.Force && path.Count != 1) || create == CreationMode.CreateIfNotExist) {
				LinkedListNode<TreeItem> sCreated = null;
				LinkedListNode<TreeItem> lCreated = _items.First;
				int idHash = path.Peek().GetHashCode();
				while(lCreated != null) {
					TreeItem item = lCreated.Value;
					if (item.IdEquals(idHash)) {
						item.useCount++;
						item.levelAccumulator = level;
						if (doBubbleSort && sCreated != null && item.useCount > sCreated.Value.useCount) {
							_items.Remove(lCreated);
							_items.AddBefore(sCreated, lCreated);
						}
						path.Pop();
						return item.createItemInternal(path, create, doRemove, type, level); //recusive create next in path
					}
					level++;
					sCreated = lCreated;
					lCreated = lCreated.Next;
				}
			}
			
			// Only the last segment gets the requested type; intermediate items are plain
			// TreeItem.
			TreeItem createdItem = createTreeItem(path.Peek(), path.Count == 1 ? type : "TreeItem");
			createdItem.useCount++;
			createdItem.levelAccumulator = level;
			
			addItem(createdItem);
			path.Pop();
			// A newly created item has no children, so the rest of the path skips the search and
			// uses Force.
			return createdItem.createItemInternal(path, CreationMode.Force, doRemove, type, level); //recusive create next in path
		}
	}
	
	//factory function
	public static TreeItem createTreeItem(string id) {
		return createTreeItem(id, "TreeItem", true, null);
	}
	
	public static TreeItem createTreeItem(string id, string type) {
		return createTreeItem(id, type, true, null);
	}
	
	public static TreeItem createTreeItem(string id, string type, bool doBubbleSort) {
		return createTreeItem(id, type, doBubbleSort, null);
	}
	
	public static TreeItem createTreeItem(string id, string type, bool doBubbleSort, TreeItem parent) {
		Type typeObj;
		// Type.GetType needs a name resolvable from this assembly or an assembly-qualified name;
		// failure is rethrown with the type name.
		try { typeObj = Type.GetType(type, true); }
		catch { throw new Exception("TreeItem \"" + type + "\" not found"); }
		TreeItem treeItem = (TreeItem)Activator.CreateInstance(typeObj);
		treeItem.id = id;
		treeItem.doBubbleSort = doBubbleSort;
		treeItem.parent = parent;
		treeItem.Value.Owner = treeItem;
		return treeItem;
	}
	
	//same number of arguments as SceneGraph and same return type as SceneGraph.getChild() (in case being dumb and passing SceneGraph.getChildByIndex())
	private LinkedListNode<TreeItem> findChild(string id) {
		LinkedListNode<TreeItem> current = _items.First;
		while (current != null) {
			if (current.Value.IdEquals(id)) return current;
			current = current.Next;
		}
		return null;
	}
	
	//same arguments as SceneGraph
	public void removeItem(string id) {
		LinkedListNode<TreeItem> removeItem = findChild(id);
		if (removeItem != null) {
			_items.Remove(removeItem);
		}
	}
	
	//overload for convenience and coherence with the behaviors of other classes
	public void removeItem(TreeItem itemToRemove) {
		_items.Remove(itemToRemove);
	}
	
	//remove all items
	public void clearAllItems() {
		_items.Clear();
	}
	
	public TreeItem addItem(TreeItem item) {
		return addItem(item, false); //by default, do not merge items
	}
	
	
	public TreeItem addItem(TreeItem item, bool doMerge) {
		LinkedListNode<TreeItem> existingItem = findChild(item._id);
		
		//move all update methods
		if (item.updateMethods != null) {
			// Update pairs always live on the root, so an incoming subtree's list moves to this
			// tree's root, even when its items end up merged.
			if (RootParent.updateMethods == null) RootParent.updateMethods = new List<UpdatePair>();
			RootParent.updateMethods.AddRange(item.updateMethods);
			item.updateMethods = null;
		}
		
		// Without merging, an item whose id already exists is still appended, leaving two children
		// with that id.
		if (doMerge == false || existingItem == null) {
			item.parent = this;
			_items.AddLast(item);
		} else {
			// The guard keeps an item from merging into itself. The payload item, not the existing
			// one, is returned.
			if (item != existingItem.Value) mergeItems(item._items, existingItem.Value);
		}
		return item; //return the newly added item. This is added to FabricXMLParser focusItem; because of
		//FabricXMLParser's design, the var name holding this item (focusItem) will go out of scope after parser runs another pass
		//unless FabricXMLParser adds every item it creates to the parent, and then set the focus to the parent which persists.
	}
	
	//this function will run after having done a find on the destination child because we must
	//merge all items in the payload into the correct existing destination branch erxcept for in situations
	//where the destination branch has no items to merge into; in that case, the payload is added directly 
	//as a branch to the destitiona branch item's parent. If we skip the findChild() on the destination branch
	//item, we could waste all the items in the payload if there is an item on an inner branch that exists in
	//the payload but does not exist on the destination branch.
	private void mergeItems(LinkedList<TreeItem> newChildItems, TreeItem existingItem) {
		
		//this linked list traversal is better for the CPU checking ids because it will find 
		//child items earlier in the traversal in the source 
		//but the child items will come out as a reversed order of the destination linked list
		//the need for sorting may be better solved with a collection designed for sorting
		for (LinkedListNode<TreeItem> existingItems = existingItem._items.Last; existingItems != null; existingItems = existingItems.Previous) {
			LinkedListNode<TreeItem> newItems = newChildItems.Last;
			while (newItems != null) {
				if (newItems.Value.IdEquals(existingItems.Value._id)) {
					mergeItems(newItems.Value._items, existingItems.Value); //recursive merge
					// Previous is saved first because Remove detaches the node and clears its
					// links.
					LinkedListNode<TreeItem> temp = newItems.Previous; //save the loop control to prevent crash when we remove
					newChildItems.Remove(newItems); //remove merged from the source
					newItems = temp;
				}
				else newItems = newItems.Previous;
			}
		}
		
		//send remaining source child items to the destination parent
		foreach (TreeItem item in newChildItems) { //use foreach because according to Microsoft, this operatation does not violate the collection
			item.parent = existingItem;
			existingItem._items.AddLast(item);
		}
	}
	
	public void overlayItem(TreeItem item) {
		if (!item.IdEquals(_id)) return;
		// An empty incoming value leaves the current value alone, and the default save rule never
		// overwrites one already set.
		if (!string.IsNullOrEmpty(item.Value.String)) _val.copyFieldsFrom(item.Value, true);
		if (item.saveRule != WRITE_IF_CHANGED) saveRule = item.saveRule;
		
		foreach (TreeItem i in item._items) {
			LinkedListNode<TreeItem> match = findChild(i._id);
			if (match == null) {
				TreeItem clone = i.getClone(true);
				addItem(clone);
				// Items new to this tree are marked dirty so a later save writes them out.
				clone.Value.isDirty = true;
			} else {
				match.Value.overlayItem(i);
			}
		}
	}
	
	//hand an instantiation function to the TreeItem's constructor
	//but this method is necessary for TreeItem instantiation inside of TreeItem
	//unless we have RTTI
	public TreeItem getClone() {
		return getClone(false);
	}
	
	public TreeItem getClone(bool doMakeDirty) {
		// The clone keeps the source's parent reference, but the root clone is not in that
		// parent's list; addItem reparents the child clones.
		TreeItem clone = createTreeItem(_id, GetType().ToString(), doBubbleSort, parent);
		clone.saveRule = saveRule;
		clone.isAttribute = isAttribute;
		clone.Value.copyFieldsFrom(this.Value);
		if (doMakeDirty) clone.Value.isDirty = true;
		foreach (TreeItem i in _items) {
			clone.addItem(i.getClone(doMakeDirty));
		}
		return clone;
	}
	
	//debug parser
	public void listItems() {
		listItems(string.Empty);
	}
	
	public void listItems(int depth) {
		listItems(string.Empty, depth);
	}
	
	//recursively check nested compartment structure
	public void listItems(string tab, int depth) {
		if (Debug.isDebugBuild) Debug.Log(tab + "id: \"" + _id + "\", value: " + this.Value.String + ", type: " + GetType().ToString() + ", useCount: " + useCount + ", levelAccumulator: " + levelAccumulator);
		if (depth <= 0) return;
		depth--;
		foreach (TreeItem item in items) {
			item.listItems(tab + "|\t\t", depth);
		}
	}
	
	//recursively check nested compartment structure
	public void listItems(string tab) {
		if (Debug.isDebugBuild) Debug.Log(tab + "id: \"" + _id + "\", value: " + this.Value.String + ", type: " + GetType().ToString() + ", useCount: " + useCount + ", levelAccumulator: " + levelAccumulator);
		foreach (TreeItem item in _items) {
			item.listItems(tab + "|\t\t");
		}
	}
	
	public string getPath() {
		return getPath(string.Empty, false);
	}
	
	public string getPath(string path) {
		return getPath(path, false);
	}
	
	public string getPath(string path, bool excludeRoot) { //recursively get the nested compartment path
		if (parent == null) return path;
		path = _id + path;
		// The root's id never appears. For root R > a > b, b.getPath() gives ".a.b" and
		// getPath(string.Empty, true) gives "a.b".
		if (parent.parent == null && excludeRoot) return path;
		return parent.getPath("." + path, excludeRoot);
	}
	
	//for making traces shorter
	public string getSerial() {
		StringBuilder serialResult = new StringBuilder();
		serialResult.Append(_id);
		if (numItems > 0) {
			serialResult.Append("(");
			int i = 0;
			foreach (TreeItem item in _items) {
				// For a with children b and c, where c holds d, this gives "a(b,c(d))".
				serialResult.Append(item.getSerial() + (i < (numItems-1) ? "," : string.Empty));
				i++;
			}
			serialResult.Append(")");
		}
		return serialResult.ToString();	
	}
	
	//call this on a root node
	public void Update() {
		if (updateMethods == null) return;
		foreach (UpdatePair pair in updateMethods) {
			// Each registered method is invoked with no arguments, so it must be public and
			// parameterless.
			pair.methodToCall.Invoke(pair.itemToUpdate, new object[]{});
		}
	}
	
	//can be called by child to find root
	private TreeItem findRootParent() {
		TreeItem temp = this;
		while (temp.parent != null) {
			temp = temp.parent;
		}
		return temp;
	}
	
	//XML methods
	private void addXmlElement(XmlDocument doc, XmlElement parent) {
		if (isAttribute) {
			// Attribute items become an attribute of the parent element instead of a child
			// element.
			parent.SetAttribute(_id, _val.String);
		} else {
			XmlElement elem = doc.CreateElement(_id); //create the element node
			if (_val.String != string.Empty) elem.SetAttribute("value", _val.String); //set it's value (will show as an attribute in xml)
			foreach (TreeItem item in _items) {
				item.addXmlElement(doc, elem);
			}
			parent.AppendChild(elem); //append the node element to the XmlDocument, but nested as a child
		}
	}
	
	private void addXmlElement(XmlDocument doc) { //override
		XmlElement elem = doc.CreateElement(_id); //create the element node
		if (_val.String != string.Empty) elem.SetAttribute("value", _val.String); //set it's value (will show as an attribute in xml)
		foreach (TreeItem item in _items) {
			item.addXmlElement(doc, elem);
		}
		doc.AppendChild(elem); //append the node element to the XmlDocument, but nested as a child
	}
	
	public XmlDocument getXml(XmlOverlayType overlayType, string overlayName, string overlayPath) {
		if (isAttribute) {
			if (Debug.isDebugBuild) Debug.LogError("Cannot save XML using this TreeItem as a root because it is marked as an attribute");
			return null;
		}
		
		XmlDocument doc = new XmlDocument(); //Create the XML Declaration, and append it to XML document		
		XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", null, null);
		doc.AppendChild(dec);
		if (overlayType != XmlOverlayType.None) {
			XmlElement overlayRoot = doc.CreateElement(overlayName); //create an element that matches the file overlay name
			XmlElement overlayPathNode = doc.CreateElement("overlay");	//add an overlay node, with an overlay type and item path
			overlayPathNode.SetAttribute("overlayType", overlayTypeNames[(int)overlayType]);
			overlayPathNode.SetAttribute("path", overlayPath);
			overlayRoot.AppendChild(overlayPathNode);
			addXmlElement(doc, overlayRoot);
			doc.AppendChild(overlayRoot);
		} else {
			addXmlElement(doc);
		}
		return doc;
	}
	
	public XmlDocument createSaveXML(string saveName) {
		return createSaveXML(saveName, false);
	}
	
	public XmlDocument createSaveXML(string saveName, bool doAddXMLDeclaration) {
		if (isAttribute) {
			if (Debug.isDebugBuild) Debug.LogError("Cannot save XML using this TreeItem as a root because it is marked as an attribute");
			return null;
		}
		
		XmlDocument doc = new XmlDocument(); //Create the XML Declaration, and append it to XML document		
		if (doAddXMLDeclaration) {
			XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", null, null);
			doc.AppendChild(dec);
		}
		
		XmlElement overlayRoot = doc.CreateElement(saveName); //create an element that matches the file overlay name
		XmlElement overlayPathNode = doc.CreateElement("overlay");	//add an overlay node, with an overlay type and item path
		overlayPathNode.SetAttribute("overlayType", "override");
		overlayPathNode.SetAttribute("path", getPath(string.Empty, true));
		overlayRoot.AppendChild(overlayPathNode);
		// getItemXMLData reads doSave, so the flags have to be computed first.
		setDoSave();
		XmlElement savedItem = getItemXMLData(doc);
		if (doSave && savedItem != null) {
			overlayRoot.AppendChild(savedItem);
		}
		doc.AppendChild(overlayRoot);
		return doc;
	}
	
	public virtual XmlElement getItemXMLData(XmlDocument doc) {
		
		// Depends on setDoSave having run on this subtree.
		if (doSave == false) return null;
		XmlElement rtnElem = doc.CreateElement(_id); //create the element node
		// A skipped item still emits an empty element and recurses, so dirty descendants keep
		// their path in the saved file.
		if (saveRule != SKIP) {
			if (GetType().ToString() != "TreeItem") {
				rtnElem.SetAttribute("type", GetType().ToString());
			}
			// Unchanged values are left out unless the rule forces them.
			if (Value.isDirty || saveRule == FORCE) {
				rtnElem.SetAttribute("value", Value.String);
			}
			if (saveRule != WRITE_IF_CHANGED) {
				rtnElem.SetAttribute("save", saveRule + string.Empty);
			}
			foreach (TreeItem item in items) {
				if (item.isAttribute) {
					// Attribute children are rewritten whenever the parent is dirty, as well as
					// when they are dirty themselves.
					if (Value.isDirty || item.Value.isDirty || saveRule == FORCE) {
						rtnElem.SetAttribute(item._id, item.Value.String);
					}
				}
			}
		}
		foreach (TreeItem item in items) {
			if (!item.isAttribute) {
				XmlElement embedItem = item.getItemXMLData(doc);
				if (embedItem != null) rtnElem.AppendChild(embedItem);
			}
		}
		return rtnElem;
	}
	
	//propagate isDirty values up
	protected virtual bool setDoSave() {
		doSave = false;
		// HALT returns before visiting children, so nothing under this item is saved.
		if (saveRule == HALT) return doSave;
		if (saveRule == FORCE || (saveRule != SKIP && Value.isDirty)) {
			doSave = true;
		}
		foreach (TreeItem item in items) {
			// Any saving descendant makes every ancestor save too, so that the path down to it is
			// written.
			if (item.setDoSave() == true) doSave = true;
		}
		return doSave;
	}
	
	//traverse a root-to-event path to dispatch treeitems
	public static TreeItem getEventItem(string eventPath) {
		return FacadeManager.Instance.getItem("events." + eventPath);
	}
	
	public void dispatchEvent(string eventPath) { //path starts at events, not the root data node containing it
		if (eventPath.Length == 0) return;
		eventPath = "events." + eventPath;
		string[] ids = eventPath.Split(new char[]{'.'});
		// For "door.open" this looks up "events.door" and then dispatches every child with id
		// "open".
		eventPath = eventPath.Substring(0, eventPath.LastIndexOf('.'));
		string branchId = ids[ids.Length-1];
		TreeItem target = FacadeManager.Instance.getItem(eventPath);
		
		if (target == null) {
			if (Debug.isDebugBuild) Debug.LogWarning("target \"" + eventPath + "\" not found");
			return;
		}
		
		bool bubbleSave = target.doBubbleSort;
		// Reordering target's children during the foreach would make the enumerator throw.
		target.doBubbleSort = false;
		foreach (TreeItem item in target.items) {
			if (item.IdEquals(branchId)) {
				dispatchEvent(item);
			}
		}
		target.doBubbleSort = bubbleSave;
		
	}
	
	public void dispatchEvent(TreeItem treeItemEvent) {
		//expected that treeItemEvent structure
		//has "target" child
		TreeItem bTarget = treeItemEvent.getItem("target");
		if (bTarget == null) {
			if (Debug.isDebugBuild) Debug.LogError("event " + treeItemEvent.getId() + " has no target");
			return;
		}
		GameItem target = bTarget.Value.GameItem;
		TreeItem targetTreeItem = null;
		if (target == null) {
			targetTreeItem = bTarget.Value.TreeItem;
			//junction check
			if (targetTreeItem == null) {
				if (Debug.isDebugBuild) Debug.LogError("event " + treeItemEvent.getId() + " target \"" + bTarget.Value.String + "\" not found");
				return;
			} else {
				TreeItem bMethod = treeItemEvent.getItem("method");
				if (bMethod != null) {
					foreach (MethodInfo method in targetTreeItem.Value.Methods) {
						// Only the first method with a matching name runs, and if none matches the
						// event is dropped.
						if (method.Name == bMethod.Value.String) {
							method.Invoke(targetTreeItem, new object[]{treeItemEvent});
							break;
						}
					}
				} else {
					targetTreeItem.receiveEvent(treeItemEvent);
				}
			}
		} else target.receiveEvent(treeItemEvent);
	}
	
	public virtual void receiveEvent(TreeItem eventTreeItem) {
		// The event must have an "event" child, or this throws; unknown event names are ignored.
		switch (eventTreeItem.getItem("event").Value.String) {
		case "setBool":
			// The new value is taken from the event item's own value, not from a child.
			Value.Bool = eventTreeItem.Value.Bool;
			if (Debug.isDebugBuild) Debug.Log("Set bool on " + getPath() + " to " + Value.Bool);
			break;
		case "setInt":
			Value.Int = eventTreeItem.Value.Int;
			if (Debug.isDebugBuild) Debug.Log("Set int on " + getPath() + " to " + Value.Int);
			break;
		case "setFloat":
			Value.Float = eventTreeItem.Value.Float;
			if (Debug.isDebugBuild) Debug.Log("Set float on " + getPath() + " to " + Value.Float);
			break;
		case "setString":
			Value.String = eventTreeItem.Value.String;
			if (Debug.isDebugBuild) Debug.Log("Set string on " + getPath() + " to " + Value.String);
			break;
		}
	}
}
