// overlay types of saved xml, in the order of TreeItem's overlayTypeNames
public enum XmlOverlayType { None, Merge, Add, Override }
