// The script list docked in the scripts pane is the script panel under another name.
global using ScriptListView = Geometry.ScriptPanel;
