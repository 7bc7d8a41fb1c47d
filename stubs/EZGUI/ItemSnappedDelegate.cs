// Stand-in for EZGUI's ItemSnappedDelegate: called by a UIScrollList when it comes to rest on an item.
public delegate void ItemSnappedDelegate(IUIListObject item);
