// CipherBase is IInputEventHandler (Geometry.3.cs) under another name.
global using CipherBase = Geometry.IInputEventHandler;
