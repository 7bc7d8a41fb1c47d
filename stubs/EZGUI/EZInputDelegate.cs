// Stand-in for EZGUI's EZInputDelegate: the handler a control calls with each pointer event it receives.
public delegate void EZInputDelegate(ref POINTER_INFO ptr);
