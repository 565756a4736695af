// CipherBase is IInputEventHandler (SharedTypes.cs) under another name.
global using CipherBase = Geometry.IInputEventHandler;
