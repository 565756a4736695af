// The serial connection's command mode takes the handshake values (None, XOnXOff,
// RequestToSend) and is stored as int: it is the framework's Handshake under another name.
global using CommandMode = System.IO.Ports.Handshake;
