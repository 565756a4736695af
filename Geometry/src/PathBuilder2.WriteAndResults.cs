/*
 * Saves this path builder's settings and computed paths to a binary stream, gathers computed
 * polygons into one ordered Entries list, and serves one polygon per index when toolpaths are
 * generated. CollectResults fills Entries, and in hatched modes it reads them from the first
 * layer's path groups. It also clears isAlternating. SubdividePath then reads Entries by index and
 * mirrors the index while isAlternating is set. It flips isAlternating at the end of each pass, so
 * unless IsHidden, successive passes run in opposite directions.
 */
using TORVITRO.Cam;
using System;
using System.Collections.Generic;
using System.IO;

namespace Geometry
{
  public partial class PathBuilder2 : ShapeElement
  {
    /// <summary>
    /// Values are written in a fixed order, which is the stream layout, so reordering or inserting
    /// a call changes the written format.
    /// </summary>
    protected override void WriteState( BinaryWriter writer )
    {
      writer.WriteNamedBool( StringDecoder.DecryptString3( 871140138 ), IsRounded );
      writer.WriteNamedBool( StringDecoder.DecodeString4( 978986777 ), this.IsEnabled2 );
      writer.WriteNamedBool( StringDecoder.DecodeText( 1401822968 ), IsInverted );
      writer.WriteNamedDouble( StringDecoder.DecodeString3( 1596659344 ), cornerRadius );
      writer.WriteNamedColor( StringDecoder.DecryptString2( 920047029 ), color );
      writer.WriteNamedBool( StringDecoder.ResolveCachedString( 1265197001 ), IsVisible );
      writer.WriteNamedPoint3D( StringDecoder.DecryptString( 428062728 ), origin );
      writer.WriteNamedDouble( StringDecoder.DecodeString2( 417595425 ), OffsetX );
      writer.WriteNamedDouble( StringDecoder.DecodeString( 1390533334 ), OffsetY );
      writer.WriteNamedDouble( StringDecoder.DecryptString4( 1188681691 ), this.Width );
      writer.WriteNamedDouble( StringDecoder.DecryptString3( 871140116 ), Thickness );
      writer.WriteNamedDouble( StringDecoder.DecodeString4( 978986776 ), Resolution );
      writer.WriteNamedDouble( StringDecoder.DecodeText( 1401822969 ), this.MinDistance );
      writer.WriteNamedInt( StringDecoder.DecodeString3( 1596659345 ), (int)fillMode );
      writer.WriteNamedInt( StringDecoder.DecryptString2( 920047028 ), (int)engraveMethod );
      writer.WriteNamedBool( StringDecoder.ResolveCachedString( 1265196829 ), IsHidden );
      writer.WriteNamedBool( StringDecoder.DecryptString( 428062950 ), IsClosed3 );
      writer.WriteNamedInt( StringDecoder.DecodeString2( 417595424 ), (int)Profile );
      writer.WriteNamedDouble( StringDecoder.DecodeString( 1390533331 ), this.Scale );
      writer.WriteNamedDouble( StringDecoder.DecryptString4( 1188681690 ), this.Step );
      writer.WriteNamedBool( StringDecoder.DecryptString3( 871140137 ), IsEnabled );
      writer.WriteNamedInt( StringDecoder.DecodeString4( 978986972 ), Version );
      writer.WriteNamedDouble( StringDecoder.DecodeText( 1401822970 ), tolerance );
      writer.WriteNamedInt( StringDecoder.DecodeString3( 1596659277 ), (int)Quality );
      writer.WriteNamedDouble( StringDecoder.DecryptString2( 920047031 ), Spacing );
      // The count comes before the per-node values, so it marks where they end in the stream.
      writer.WriteNamedInt( StringDecoder.ResolveCachedString( 1265196830 ), pathSegments.Count );
      foreach ( PathNode node in pathSegments )
      {
        IntWriter.WriteInt( writer, node.GetZOrder(), 27, 33 );
      }
      // Layer models take precedence, and Entries are written only when there are no layers. If
      // there are no layers and Entries is null, nothing follows the node values.
      if ( Layers.Count > 0 )
      {
        writer.WriteNamedInt( StringDecoder.DecryptString3( 871140136 ), Layers.Count );
        foreach ( SceneModel layer in Layers )
        {
          layer.WriteTo( writer );
        }
      }
      else if ( Entries != null )
      {
        ResourceDisposer.WriteString( writer, StringDecoder.DecodeText( 1401822951 ), 499, 454 );
        MeshExtensions.WriteItems( Entries, writer );
      }
    }

    public override void CollectResults()
    {
      List<List<Polygon2>> list = new List<List<Polygon2>>();
      if ( fillMode == CutModeKind.Contour )
      {
        // In contour mode, the existing Entries become a single group, so Entries must be non-null
        // here or the List constructor throws.
        list.Add( new List<Polygon2>( Entries ) );
      }
      else
      {
        // Otherwise Layers[0] must exist. Each top-level group is flattened into one list, so a
        // group holding sublists of 3 and 1 polygons becomes a list of 4.
        foreach ( List<List<Polygon2>> current in Layers[0].PathGroups )
        {
          List<Polygon2> list2 = new List<Polygon2>();
          foreach ( List<Polygon2> current2 in current )
          {
            foreach ( Polygon2 current3 in current2 )
            {
              list2.Add( current3 );
            }
          }
          list.Add( list2 );
        }
      }
      if ( IsHidden )
      {
        // When visible, reversal happens only for Horizontal engraving. When not visible, it
        // happens only when engraveMethod is the enum's default value. Both the polygon order
        // within each group and every polygon's segment direction are reversed.
        if ( IsVisible ? engraveMethod == Engrave3DMethod.Horizontal : engraveMethod == default( Engrave3DMethod ) )
        {
          foreach ( List<Polygon2> current4 in list )
          {
            current4.Reverse();
            foreach ( Polygon2 current5 in current4 )
            {
              current5.ReverseSegments( true );
            }
          }
        }
      }
      // Entries is replaced by the concatenation of the groups in order, and SubdividePath indexes
      // into this list.
      Entries = new List<Polygon2>();
      foreach ( List<Polygon2> current6 in list )
      {
        foreach ( Polygon2 current7 in current6 )
        {
          Entries.Add( current7 );
        }
      }
      // This resets the alternation so the next pass starts in forward order.
      isAlternating = false;
      base.CollectResults();
    }

    public override int CountSegments()
    {
      int num = 0;
      if ( Layers.Count > 0 )
      {
        foreach ( List<List<Polygon2>> current in Layers[0].PathGroups )
        {
          foreach ( List<Polygon2> current2 in current )
          {
            foreach ( Polygon2 current3 in current2 )
            {
              num++;
            }
          }
        }
      }
      // Contour mode overrides the layer count with Entries.Count, even when layers exist.
      if ( fillMode == CutModeKind.Contour )
      {
        num = Entries.Count;
      }
      return num;
    }

    public override bool IsClosedPath()
    {
      return true;
    }

    public override List<Polygon2> SubdividePath( int index, double offset, double level, double progress, double step )
    {
      // While alternating and not hidden, the index is mirrored. With 5 entries, index 1 reads
      // Entries[3].
      Polygon2 source = Entries[IsHidden || !isAlternating ? index : Entries.Count - index - 1];
      Polygon2 polygon = null;
      if ( fillMode == CutModeKind.Contour )
      {
        // Below the threshold, polygon stays null and an empty list is returned.
        if ( level >= Clock.GetThreshold() )
        {
          polygon = source.Clone();
          polygon.TransformSegments( level );
          polygon = this.AdjustPath( polygon, offset, level, progress, step );
        }
      }
      else
      {
        polygon = this.SubdivideCurve( source.Clone(), level );
      }
      // Mirrored entries are also reversed, so the pass runs in the opposite direction.
      if ( polygon != null && !IsHidden && isAlternating )
      {
        polygon.ReverseSegments( true );
      }
      if ( polygon != null && IsHidden && !IsVisible )
      {
        polygon.ReverseSegments( true );
      }
      // When the first segment's start matches the last segment's end, the polygon is treated as
      // closed.
      if ( polygon != null && polygon.Count > 1 && ChartModel.Point3DEquals( polygon[0].GetStartPoint(), polygon[polygon.Count - 1].GetEndPoint(), 143, 231 ) )
      {
        polygon.IsClosed2( !IsVisible );
      }
      // The toggle fires only at the last index with progress exactly 0.0. It runs before the null
      // check, so it still happens when no polygon was produced.
      if ( index == Entries.Count - 1 && progress == 0.0 )
      {
        isAlternating = !isAlternating;
      }
      if ( polygon == null )
      {
        return new List<Polygon2>();
      }
      List<Polygon2> result;
      if ( this.isActive )
      {
        // The offset is increased by a tenth of UnitScale, and the width is 1.5 times Thickness,
        // so a Thickness of 2 gives 3.
        result = this.SplitPolygon( polygon, offset + CurveGeometry.UnitScale * 0.1, Thickness * 1.5 );
      }
      else
      {
        result = new List<Polygon2>
        {
          polygon
        };
      }
      return result;
    }

    /// <summary>
    /// This element produces no hatch lines, whatever bounds are passed in.
    /// </summary>
    public override List<Polygon2> GenerateHatchLines( double minX, double minY, double maxX, double maxY )
    {
      return new List<Polygon2>();
    }
  }
}
