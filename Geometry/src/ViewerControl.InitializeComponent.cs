namespace Geometry
{
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Automation;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Interop;
  using System.Windows.Markup;
  using System.Windows.Media;
  using System.Windows.Media.Animation;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
  public partial class ViewerControl : System.Windows.Controls.ContentControl, System.Windows.Markup.IComponentConnector
  {
    
    
    #region Fields

    internal System.Windows.Controls.Grid rootGrid;
    
    internal System.Windows.Controls.ColumnDefinition mainColumn;
    
    internal global::Geometry.MarqueeControl contentHost;
    
    public System.Windows.Controls.TextBlock headerText;
    
    internal System.Windows.Controls.Border headerBorder;
    
    internal System.Windows.Controls.WrapPanel toolbarPanelA;
    
    internal System.Windows.Controls.WrapPanel toolbarPanelB;
    
    internal System.Windows.Controls.Button buttonA1;
    
    internal System.Windows.Controls.Primitives.ToggleButton expandToggle;
    
    internal System.Windows.Controls.Button applyButton;
    
    internal System.Windows.Controls.Button buttonA3;
    
    internal System.Windows.Controls.Primitives.ToggleButton gridToggle;
    
    internal System.Windows.Controls.Primitives.ToggleButton axesToggle;
    
    internal System.Windows.Controls.Primitives.ToggleButton PrimaryToggle;
    
    internal System.Windows.Controls.Primitives.ToggleButton SecondaryToggle;
    
    internal System.Windows.Controls.Button buttonB1;
    
    internal System.Windows.Controls.Primitives.ToggleButton smoothingToggle;
    
    internal System.Windows.Controls.WrapPanel panelB1;
    
    internal System.Windows.Controls.Button ExpandButton;
    
    internal System.Windows.Controls.Button SpinDownButton;
    
    internal System.Windows.Controls.Button SpinUpButton;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleB4;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleB5;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleC1;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleC2;
    
    internal System.Windows.Controls.WrapPanel panelC1;
    
    internal System.Windows.Controls.WrapPanel panelC2;
    
    internal System.Windows.Controls.Primitives.ToggleButton DecimalToggle;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleC4;
    
    internal System.Windows.Controls.Button DropdownButton;
    
    internal System.Windows.Controls.Button buttonC2;
    
    internal System.Windows.Controls.Button buttonC3;
    
    internal System.Windows.Controls.Grid gridC;
    
    internal System.Windows.Controls.Grid contentGrid;
    
    internal System.Windows.Controls.Border borderD1;
    
    internal System.Windows.Controls.TextBlock labelD1;
    
    internal System.Windows.Controls.TextBox InputTextBox;
    
    internal System.Windows.Controls.TextBlock labelD2;
    
    internal System.Windows.Controls.TextBox ValueTextBox;
    
    internal System.Windows.Controls.Border borderD2;
    
    internal System.Windows.Controls.Button OkButton;
    
    internal System.Windows.Controls.Button CancelButton;
    
    internal System.Windows.Controls.Button UndoButton;
    
    internal System.Windows.Controls.Button RedoButton;
    
    internal System.Windows.Controls.Button ClearButton;
    
    internal System.Windows.Controls.Border InputBorder;
    
    internal System.Windows.Controls.WrapPanel panelE1;
    
    internal System.Windows.Controls.Primitives.ToggleButton autoScaleToggle;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleE2;
    
    internal System.Windows.Controls.WrapPanel legendPanel;
    
    internal System.Windows.Controls.Primitives.ToggleButton colorToggle;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleE4;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleE5;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleF1;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleF2;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleF3;
    
    internal System.Windows.Controls.Primitives.ToggleButton SelectorToggle;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleF5;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleF6;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleF7;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleF8;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleF9;
    
    internal System.Windows.Controls.WrapPanel panelF;
    
    internal System.Windows.Controls.Border borderG;
    
    internal System.Windows.Controls.WrapPanel leftWrapPanel;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleG1;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleG2;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleG3;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleG4;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleG5;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleG6;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleG7;
    
    internal System.Windows.Controls.Primitives.ToggleButton ModeToggle;
    
    internal System.Windows.Controls.WrapPanel panelH1;
    
    internal System.Windows.Controls.Border borderH;
    
    internal System.Windows.Controls.WrapPanel KeypadPanel;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleH1;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleH2;
    
    internal System.Windows.Controls.Primitives.ToggleButton symbolToggle;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleH4;
    
    internal System.Windows.Controls.WrapPanel ResultPanel;
    
    internal System.Windows.Controls.WrapPanel panelH4;
    
    internal System.Windows.Controls.Border borderI;
    
    internal System.Windows.Controls.WrapPanel panelI;
    
    internal System.Windows.Controls.Primitives.ToggleButton ViewToggle;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleI2;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleI3;
    
    internal System.Windows.Controls.Primitives.ToggleButton HistoryToggle;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleI5;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleI6;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleI7;
    
    internal System.Windows.Controls.Primitives.ToggleButton toggleI8;
    
    internal System.Windows.Controls.Primitives.ToggleButton PopupToggle;
    
    internal System.Windows.Controls.Grid emptyStateGrid;
    
    internal System.Windows.Controls.GroupBox filterGroup;
    
    internal System.Windows.Controls.TextBlock labelJ;
    #endregion

    private bool isInitialized;
  }
}
