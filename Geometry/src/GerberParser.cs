using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Media.Media3D;

namespace Geometry
{
  public class GerberParser : PageLoader
  {
    /// <summary>
    /// Aperture builders keyed by the code text read in the definition branch. A later definition
    /// with the same key replaces the earlier one, and an unrecognised shape stores null.
    /// </summary>
    private Dictionary<string, PathBuilder4> apertures;
    private Dictionary<string, string> definitions;
    /// <summary>
    /// Text of the block being assembled. It can span several input lines and is reset at the end
    /// of each OnLineRead that gets past the early returns.
    /// </summary>
    private string buffer;
    private PathBuilder4 currentAperture;
    /// <summary>
    /// Set from the first character after the format code. Only one of the two omission flags is
    /// normally expected to be set.
    /// </summary>
    private bool omitLeadingZeros;
    private bool omitTrailingZeros;
    private bool regionMode;
    /// <summary>
    /// Digit counts come from single ASCII digits in the format parameter; the totals
    /// xDigits/yDigits set the width that ParseX/ParseY pad to.
    /// </summary>
    private int xIntegerDigits;
    private int xDecimalDigits;
    private int xDigits;
    private int yIntegerDigits;
    private int yDecimalDigits;
    private int yDigits;
    /// <summary>
    /// Set by the flash D code. It makes the next motion code or M2 stamp the aperture once at the
    /// current point instead of drawing a stroke.
    /// </summary>
    private bool flashPending;
    private bool penDown;
    private double offsetA;
    private double offsetB;
    private double scaleA;
    private double scaleB;
    private double imageValue;
    /// <summary>
    /// Cleared only by the pen-down D pair and set back to true by every other D code. It gates the
    /// M2 draw branch.
    /// </summary>
    private bool allowFinalDraw;

    public GerberParser()
    {
      apertures = new Dictionary<string, PathBuilder4>();
      definitions = new Dictionary<string, string>();
      buffer = StringDecoder.DecryptString(428062858);
      // Zoom is the default G code for X/Y coordinates that arrive without one, so starting at 1
      // makes a bare coordinate use the case-1 path.
      Zoom = 1;
    }

    /// <summary>
    /// Clears position, pen and flash state and the stored offsets and scales. It leaves apertures,
    /// the number format, regionMode and currentAperture as they are, so those carry over across
    /// resets.
    /// </summary>
    protected override void OnReset()
    {
      flashPending = false;
      penDown = false;
      OffsetX = 0.0;
      OffsetY = 0.0;
      offsetA = 0.0;
      offsetB = 0.0;
      scaleA = 0.0;
      scaleB = 0.0;
      imageValue = 0.0;
      allowFinalDraw = true;
    }

    protected override void OnLineRead(string line)
    {
      // Upper-casing first lets every later character test ('L', 'T', 'I', 'X', 'D', ...) compare
      // against capitals only.
      string text = Facet.ToUpperText(line, 662, 755);
      // Lines matching either of these affixes are dropped before they reach buffer.
      if (ShapeFileImporter.MatchesAffix(text, StringDecoder.DecryptString4(1188681634), 818, 776) || ShapeFileImporter.MatchesAffix(text, StringDecoder.DecodeString(1390533445), 869, 863))
        return;
      // Decides whether the new line is appended to the pending block or whether buffer is left
      // for the check below that replaces it outright.
      if (ShapeFileImporter.MatchesAffix(text, StringDecoder.DecryptString3(871139998), 510, 452) || CrossShape.IsDifferent(buffer, StringDecoder.DecryptString2(920046895), 744, 654))
      {
        if (ViewportController.ႤႥ(buffer, 347, 265) > 0)
          buffer = PageEnumerator.JoinText(buffer, StringDecoder.DecodeText(1401823077), 382, 374);
        if (ShapeFileImporter.MatchesAffix(text, StringDecoder.DecryptString3(871139980), 133, 190))
        {
          // Appends the line without its final character.
          buffer = PageEnumerator.JoinText(buffer, ColorTextBox.SubstringOrRemove(text, 0, ViewportController.ႤႥ(text, 599, 517) - 1, 305, 361), 77, 69);
        }
        else
        {
          // In this one case the last character of buffer is dropped before the line is appended,
          // so the two pieces join without it.
          if (PolylineVisual3D.StringEquals(text, StringDecoder.DecodeString4(978986780), 90, 48) && ViewportController.ႤႥ(buffer, 378, 296) > 0 && ShapeFileImporter.MatchesAffix(buffer, StringDecoder.DecodeString2(417595511), 468, 495))
            buffer = ColorTextBox.SubstringOrRemove(buffer, 0, ViewportController.ႤႥ(buffer, 542, 588) - 1, 672, 760);
          buffer = PageEnumerator.JoinText(buffer, text, 604, 596);
        }
      }
      if (PolylineVisual3D.StringEquals(buffer, StringDecoder.DecodeString(1390533207), 785, 891))
        buffer = text;
      // Returns while buffer still matches the first affix but not the second, meaning the block
      // is incomplete; the next line continues it.
      if (ShapeFileImporter.MatchesAffix(buffer, StringDecoder.DecodeString3(1596659475), 431, 405) && !ShapeFileImporter.MatchesAffix(buffer, StringDecoder.DecodeString2(417595610), 63, 4))
        return;

      // x and y start at the current position, so an axis missing from the block keeps its
      // previous value.
      double x = OffsetX;
      double y = OffsetY;
      int mCode = -1;
      int gCode = -1;
      int index = 0;
      bool parameterBlock = false;

      // A leading '%' marks a parameter block. It may hold several two-character codes, which are
      // consumed one after another while more than two characters remain.
      if (FileUtilities.GetCharAt(buffer, 0, 185, 175) == '%')
      {
        parameterBlock = true;
        while (ViewportController.ႤႥ(buffer, 281, 331) > 2)
        {
          // Each pass drops one character and then reads a two-character code. Every branch below
          // rebuilds buffer so that the next pass starts at the following code.
          buffer = PageSettings2.SkipChars(buffer, 1, 810, 810);
          string code = ColorTextBox.SubstringOrRemove(buffer, 0, 2, 464, 392);
          buffer = PageSettings2.SkipChars(buffer, 2, 80, 80);
          if (code == StringDecoder.DecryptString(428063126))
          {
            // Rebuilds buffer from a fixed prefix plus the text after a delimiter, skipping this
            // parameter's contents without reading them.
            buffer = PageEnumerator.JoinText(StringDecoder.DecryptString2(920046654), StringExtensions2.DropThrough(buffer, StringDecoder.DecodeString2(417595818)), 92, 84);
          }
          else if (code == StringDecoder.DecodeText(1401823103))
          {
            // The format parameter is read by fixed positions. For example, "LAX25Y25*" gives
            // omitLeadingZeros true, xIntegerDigits 2, xDecimalDigits 5 and xDigits 7, and the
            // same for Y; positions 2 and 5 are not inspected.
            omitLeadingZeros = FileUtilities.GetCharAt(buffer, 0, 246, 224) == 'L';
            omitTrailingZeros = FileUtilities.GetCharAt(buffer, 0, 237, 251) == 'T';
            // IsReady is true unless the second character is 'I'; the G90/G91 codes below set the
            // same property.
            IsReady = FileUtilities.GetCharAt(buffer, 1, 493, 507) != 'I';
            // Subtracting 48 (the character '0') turns an ASCII digit into its value.
            xIntegerDigits = FileUtilities.GetCharAt(buffer, 3, 753, 743) - 48;
            xDecimalDigits = FileUtilities.GetCharAt(buffer, 4, 667, 653) - 48;
            xDigits = xIntegerDigits + xDecimalDigits;
            yIntegerDigits = FileUtilities.GetCharAt(buffer, 6, 112, 102) - 48;
            yDecimalDigits = FileUtilities.GetCharAt(buffer, 7, 218, 204) - 48;
            yDigits = yIntegerDigits + yDecimalDigits;
            buffer = PageSettings2.SkipChars(buffer, 8, 640, 640);
          }
          else if (code == StringDecoder.DecodeString(1390533444))
          {
            buffer = PageEnumerator.JoinText(StringDecoder.DecodeString3(1596659476), StringExtensions2.DropThrough(buffer, StringDecoder.DecryptString(428063125)), 876, 868);
          }
          else if (code == StringDecoder.DecryptString2(920046652))
          {
            // The first two characters pick the unit. Anything other than the compared text falls
            // back to millimetres, and the global CurveGeometry unit switch changes together with
            // MeasureUnit.
            if (PolylineVisual3D.StringEquals(ColorTextBox.SubstringOrRemove(buffer, 0, 2, 92, 4), StringDecoder.DecryptString3(871139987), 254, 148))
            {
              MeasureUnit = System.Drawing.GraphicsUnit.Inch;
              CurveGeometry.UseInchUnits();
            }
            else
            {
              MeasureUnit = System.Drawing.GraphicsUnit.Millimeter;
              CurveGeometry.UseMetricUnits();
            }
            buffer = PageSettings2.SkipChars(buffer, 2, 565, 565);
          }
          else if (code == StringDecoder.DecryptString3(871139997))
          {
            index = 0;
            // Scans axis letters up to '*' or '%'. Only 'A' and 'B' are handled, and each is read
            // through ParseX or ParseY so the number format applies.
            while (FileUtilities.GetCharAt(buffer, index, 876, 890) != '*' && FileUtilities.GetCharAt(buffer, index, 353, 375) != '%')
            {
              switch (FileUtilities.GetCharAt(buffer, index, 409, 399))
              {
                case 'A':
                  ++index;
                  // ReadNumber leaves index on the first character after the number, so the loop
                  // continues from there.
                  offsetA = ParseX(ReadNumber(StringDecoder.DecodeString4(978986909), ref index, true));
                  break;
                case 'B':
                  ++index;
                  offsetB = ParseY(ReadNumber(StringDecoder.DecodeString(1390533207), ref index, true));
                  break;
              }
            }
            // Drops the characters the scan has consumed, leaving the terminator at the front of
            // buffer.
            buffer = PageSettings2.SkipChars(buffer, index, 788, 788);
          }
          else if (code == StringDecoder.DecryptString(428063127))
          {
            index = 0;
            while (FileUtilities.GetCharAt(buffer, index, 707, 725) != '*' && FileUtilities.GetCharAt(buffer, index, 421, 435) != '%')
            {
              switch (FileUtilities.GetCharAt(buffer, index, 418, 436))
              {
                case 'A':
                  ++index;
                  scaleA = ParseX(ReadNumber(StringDecoder.DecodeString4(978986909), ref index, true));
                  break;
                case 'B':
                  ++index;
                  scaleB = ParseY(ReadNumber(StringDecoder.DecodeString(1390533207), ref index, true));
                  break;
              }
            }
            buffer = PageSettings2.SkipChars(buffer, index, 980, 980);
          }
          else if (code == StringDecoder.DecodeText(1401823088))
          {
            buffer = PageEnumerator.JoinText(StringDecoder.DecryptString(428063125), StringExtensions2.DropThrough(buffer, StringDecoder.DecryptString4(1188681655)), 399, 391);
          }
          else if (code == StringDecoder.DecodeString(1390533447))
          {
            // Parses the text before a delimiter as a number and keeps it in imageValue, then
            // skips past that delimiter.
            imageValue = RotatableMeshNode.ParseDouble(StringExtensions2.TakeBefore(buffer, StringDecoder.ResolveCachedString(1265196896)), 527, 597);
            buffer = PageEnumerator.JoinText(StringDecoder.DecodeString(1390533441), StringExtensions2.DropThrough(buffer, StringDecoder.DecodeString4(978986652)), 699, 691);
          }
          else if (code == StringDecoder.DecryptString2(920046655))
          {
            // Starts at 1 to step over the code's first character before the unsigned aperture
            // number. The starting text passed to ReadNumber becomes part of the key, so it must
            // match the text the D handler below extracts.
            index = 1;
            string apertureCode = ReadNumber(StringDecoder.DecryptString(428063114), ref index, false);
            PathBuilder4 aperture = null;
            string shape = StringDecoder.DecryptString2(920046895);
            // Gathers the shape name up to the first ',', '*', '%' or the end of buffer.
            while (index < ViewportController.ႤႥ(buffer, 506, 424) && FileUtilities.GetCharAt(buffer, index, 1023, 1001) != ',' && FileUtilities.GetCharAt(buffer, index, 762, 748) != '*' && FileUtilities.GetCharAt(buffer, index, 489, 511) != '%')
              shape = PageEnumerator.ConcatValues(shape, (object) FileUtilities.GetCharAt(buffer, index++, 129, 151), 936, 998);
            // The parameters after the comma go to the matching shape parser. If no name matches,
            // aperture stays null and null is stored under the key.
            if (PolylineVisual3D.StringEquals(shape, StringDecoder.DecodeString4(978986627), 147, 249))
              aperture = ParseRoadShape(PageSettings2.SkipChars(buffer, index + 1, 861, 861));
            else if (PolylineVisual3D.StringEquals(shape, StringDecoder.DecodeString3(1596659477), 934, 972))
              aperture = ParsePrismShape(PageSettings2.SkipChars(buffer, index + 1, 542, 542));
            else if (PolylineVisual3D.StringEquals(shape, StringDecoder.ResolveCachedString(1265196689), 621, 519))
              aperture = ParseWedgeShape(PageSettings2.SkipChars(buffer, index + 1, 870, 870));
            else if (PolylineVisual3D.StringEquals(shape, StringDecoder.DecodeString2(417595821), 681, 707))
              aperture = ParseStyledShape(PageSettings2.SkipChars(buffer, index + 1, 739, 739));
            apertures[apertureCode] = aperture;
            buffer = PageEnumerator.JoinText(StringDecoder.DecodeString4(978986652), StringExtensions2.DropThrough(buffer, StringDecoder.DecryptString2(920046654)), 716, 708);
          }
          else if (code == StringDecoder.DecryptString3(871139996))
          {
            buffer = PageEnumerator.JoinText(StringDecoder.DecodeText(1401823089), StringExtensions2.DropThrough(buffer, StringDecoder.ResolveCachedString(1265196896)), 833, 841);
          }
          else if (code == StringDecoder.DecryptString4(1188681637))
          {
            buffer = PageEnumerator.JoinText(StringDecoder.DecodeString3(1596659476), StringExtensions2.DropThrough(buffer, StringDecoder.DecryptString(428063125)), 751, 743);
          }
          else if (code == StringDecoder.DecodeString(1390533446))
          {
            buffer = PageEnumerator.JoinText(StringDecoder.DecryptString2(920046654), StringExtensions2.DropThrough(buffer, StringDecoder.DecodeString2(417595818)), 725, 733);
          }
          else if (code == StringDecoder.DecodeString2(417595819))
          {
            buffer = PageEnumerator.JoinText(StringDecoder.DecryptString(428063125), StringExtensions2.DropThrough(buffer, StringDecoder.DecryptString4(1188681655)), 56, 48);
          }
          else if (code == StringDecoder.DecryptString(428063124))
          {
            buffer = PageEnumerator.JoinText(StringDecoder.DecodeString(1390533441), StringExtensions2.DropThrough(buffer, StringDecoder.DecodeString4(978986652)), 388, 396);
          }
          else if (code == StringDecoder.ResolveCachedString(1265196688))
          {
            buffer = PageEnumerator.JoinText(StringDecoder.DecryptString3(871139980), StringExtensions2.DropThrough(buffer, StringDecoder.DecodeString3(1596659476)), 668, 660);
          }
          else
          {
            // An unrecognised parameter code discards the whole block and returns before any
            // drawing step.
            buffer = StringDecoder.DecodeText(1401822842);
            return;
          }
        }
      }
      else
      {
        // Command block: each letter is followed by its number. The handlers step past the letter,
        // read the digits, and then step back one place because the loop's ++index follows.
        index = 0;
        while (index < ViewportController.ႤႥ(buffer, 179, 225))
        {
          switch (FileUtilities.GetCharAt(buffer, index, 774, 784))
          {
            case 'D':
              // dCode is everything from 'D' to the end of buffer after one text replacement. It
              // is compared whole, so a D code is expected to close the block.
              string dCode = TextRendererBase.ReplaceText(PageSettings2.SkipChars(buffer, index, 857, 857), StringDecoder.DecryptString3(871139980), StringDecoder.ResolveCachedString(1265196957), 904, 1019);
              allowFinalDraw = true;
              if (PolylineVisual3D.StringEquals(dCode, StringDecoder.DecodeString(1390533440), 756, 670) || PolylineVisual3D.StringEquals(dCode, StringDecoder.DecryptString3(871139986), 577, 555))
              {
                // Pen-down D pair: later case-1 moves draw strokes. Clearing allowFinalDraw keeps
                // the M2 branch from drawing on this block.
                penDown = true;
                allowFinalDraw = false;
              }
              else if (PolylineVisual3D.StringEquals(dCode, StringDecoder.DecryptString4(1188681636), 135, 237) || PolylineVisual3D.StringEquals(dCode, StringDecoder.DecodeString4(978986626), 14, 100))
              {
                penDown = false;
              }
              else if (PolylineVisual3D.StringEquals(dCode, StringDecoder.DecryptString3(871139985), 127, 21) || PolylineVisual3D.StringEquals(dCode, StringDecoder.DecodeText(1401823090), 496, 410))
              {
                // Flash: coordinates earlier in the same block are already in x/y, so the position
                // is moved there. The later BuildPaths call then gets equal start and end points,
                // and the aperture is placed once at that spot.
                flashPending = true;
                penDown = false;
                regionMode = false;
                OffsetX = x;
                OffsetY = y;
              }
              else if (apertures.ContainsKey(dCode))
              {
                // Any other D code that names a defined aperture selects it and cancels pen-down
                // and flash state. A D code that matches nothing leaves all state as it was.
                currentAperture = apertures[dCode];
                penDown = false;
                flashPending = false;
              }
              // Adding the length of the remaining text moves index to or near the end of buffer,
              // so characters after the D code are not scanned.
              index += ViewportController.ႤႥ(dCode, 203, 153);
              break;
            case 'G':
              ++index;
              // G numbers are read unsigned, so "G01" gives 1 and "G36" gives 36.
              gCode = BranchGenerator.ParseInt(ReadNumber(StringDecoder.DecryptString(428062858), ref index, false), 859, 774);
              --index;
              break;
            case 'I':
              ++index;
              string iText = ReadNumber(StringDecoder.DecodeString4(978986909), ref index, true);
              --index;
              ParseX(iText);
              break;
            case 'J':
              ++index;
              string jText = ReadNumber(StringDecoder.DecodeString4(978986909), ref index, true);
              --index;
              ParseY(jText);
              break;
            case 'M':
              ++index;
              mCode = BranchGenerator.ParseInt(ReadNumber(StringDecoder.DecodeString4(978986909), ref index, false), 823, 874);
              --index;
              break;
            case 'X':
              ++index;
              x = ParseX(ReadNumber(StringDecoder.DecryptString2(920046895), ref index, true));
              --index;
              // A coordinate with no G code in the block reuses the last motion code kept in Zoom
              // (1, 2 or 3).
              if (gCode == -1)
                gCode = Zoom;
              break;
            case 'Y':
              ++index;
              string yText = ReadNumber(StringDecoder.DecodeText(1401822842), ref index, true);
              if (gCode == -1)
                gCode = Zoom;
              --index;
              y = ParseY(yText);
              break;
          }
          ++index;
        }
      }

      // Parameter blocks never reach the motion logic. gCode -1 means the block held neither a G
      // code nor a coordinate.
      if (!parameterBlock && gCode != -1)
      {
        switch (gCode)
        {
          case 1:
            // With no aperture selected, case 1 does nothing, not even update the position.
            if (currentAperture != null)
            {
              if (penDown)
              {
                if (regionMode)
                {
                  // In region mode, a pen-down move adds a straight segment to the current outline
                  // instead of using the aperture.
                  GetCurrentOutline().AddLast(new ArcSegment(new Point3D(OffsetX, OffsetY, 0.0), new Point3D(x, y, 0.0), null));
                }
                else if (currentAperture.HasWidth())
                {
                  // Apertures with width keep building inside the builder. Their paths are only
                  // moved into Pages when the pen lifts (the HasWidth branch below) or on M2.
                  currentAperture.BuildPaths(OffsetX, OffsetY, x, y);
                }
                else
                {
                  currentAperture.BuildPaths(OffsetX, OffsetY, x, y);
                  // Apertures without width are flushed at once, and AppendPaths joins them onto
                  // the previous outline when the end points meet.
                  AppendPaths(currentAperture.TakePaths());
                }
              }
              else if (flashPending)
              {
                flashPending = false;
                currentAperture.BuildPaths(OffsetX, OffsetY, x, y);
                Pages.AddRange(currentAperture.TakePaths());
              }
              else if (currentAperture.HasWidth())
              {
                Pages.AddRange(currentAperture.TakePaths());
              }
              OffsetX = x;
              OffsetY = y;
              // After a case-1 step the motion code reverts to 1 for following bare coordinates.
              Zoom = 1;
            }
            break;
          case 2:
            // Codes 2 and 3 only move the position and record the motion code. They add no segment
            // here.
            OffsetX = x;
            OffsetY = y;
            Zoom = 2;
            break;
          case 3:
            OffsetX = x;
            OffsetY = y;
            Zoom = 3;
            break;
          case 36:
            regionMode = true;
            break;
          case 37:
            regionMode = false;
            // Ending a region closes the last outline with a straight segment if its end differs
            // from its start, then opens an empty outline so later region segments start fresh.
            if (Pages.Count > 0)
            {
              Outline2 outline = GetCurrentOutline();
              if (outline.Last.Value.GetEndPoint() != outline.First.Value.GetStartPoint())
                outline.AddLast(new ArcSegment(outline.Last.Value.GetEndPoint(), outline.First.Value.GetStartPoint(), null));
              Pages.Add(new Outline2());
            }
            break;
          case 70:
            MeasureUnit = System.Drawing.GraphicsUnit.Inch;
            CurveGeometry.UseInchUnits();
            break;
          case 71:
            MeasureUnit = System.Drawing.GraphicsUnit.Millimeter;
            CurveGeometry.UseMetricUnits();
            break;
          case 90:
            IsReady = true;
            break;
          case 91:
            IsReady = false;
            break;
        }
      }

      // M2 repeats the case-1 logic once more to flush pending work. The draw branch needs penDown
      // and allowFinalDraw together, which holds only when the pen was down and the latest D code
      // matched none of the recognised branches.
      if (mCode == 2 && currentAperture != null)
      {
        if (penDown && allowFinalDraw)
        {
          if (regionMode)
          {
            GetCurrentOutline().AddLast(new ArcSegment(new Point3D(OffsetX, OffsetY, 0.0), new Point3D(x, y, 0.0), null));
          }
          else if (currentAperture.HasWidth() && !currentAperture.IsEmpty())
          {
            Pages.AddRange(currentAperture.TakePaths());
          }
          else
          {
            currentAperture.BuildPaths(OffsetX, OffsetY, x, y);
            AppendPaths(currentAperture.TakePaths());
          }
        }
        else if (flashPending)
        {
          flashPending = false;
          currentAperture.BuildPaths(OffsetX, OffsetY, x, y);
          Pages.AddRange(currentAperture.TakePaths());
        }
        else if (currentAperture.HasWidth())
        {
          Pages.AddRange(currentAperture.TakePaths());
        }
        OffsetX = x;
        OffsetY = y;
        Zoom = 1;
      }
      // Clears the block so the next line starts a new one.
      buffer = StringDecoder.DecodeString(1390533207);
    }

    /// <summary>
    /// Appends characters from buffer at index to the given starting text and advances index past
    /// them. It stops at the end of buffer or the first character that is not a digit, or not '-',
    /// '.' or '+' when signed. For example, "X-1250Y3" from index 1 yields "-1250" added to the
    /// starting text, with index left at 6 on 'Y'.
    /// </summary>
    private string ReadNumber(string number, ref int index, bool signed)
    {
      while (index < ViewportController.ႤႥ(buffer, 501, 423))
      {
        char character = FileUtilities.GetCharAt(buffer, index, 388, 402);
        bool isDigit = character >= '0' && character <= '9';
        if (!isDigit && !(signed && (character == '-' || character == '.' || character == '+')))
          break;
        number = PageEnumerator.ConcatValues(number, (object) FileUtilities.GetCharAt(buffer, index++, 731, 717), 532, 602);
      }
      return number;
    }

    /// <summary>
    /// Adds each path as a new outline unless the last outline ends exactly where the path starts;
    /// in that case the path's segments are appended to it. When Pages is empty, all paths are
    /// added as they are, without joining among themselves.
    /// </summary>
    private void AppendPaths(List<Outline2> paths)
    {
      if (Pages.Count == 0)
      {
        Pages.AddRange(paths);
        return;
      }
      foreach (Outline2 path in paths)
      {
        // End points are compared with exact Point3D equality, so values that differ only by
        // rounding start a new outline.
        if (Pages[Pages.Count - 1].Count == 0 || Pages[Pages.Count - 1].Last.Value.GetEndPoint() != path.First.Value.GetStartPoint())
        {
          Pages.Add(path);
        }
        else
        {
          for (LinkedListNode<ArcSegment> node = path.First; node != null; node = node.Next)
            Pages[Pages.Count - 1].AddLast(node.Value);
        }
      }
    }

    /// <summary>
    /// Converts an X-axis number to a double. Text that already contains the separator is parsed
    /// directly; otherwise the sign is removed and the digits are padded to xDigits as the
    /// zero-omission flag says. The separator is then inserted after xIntegerDigits characters and
    /// the sign is reapplied.
    /// </summary>
    private double ParseX(string value)
    {
      if (SortedCollection.ContainsText(value, StringDecoder.DecodeString4(978986890), 901, 975))
        return RotatableMeshNode.ParseDouble(value, 603, 513);
      string digits = StringDecoder.DecodeString(1390533207);
      int sign = 1;
      if (FileUtilities.GetCharAt(value, 0, 576, 598) == '-')
      {
        sign = -1;
        value = PageSettings2.SkipChars(value, 1, 287, 287);
      }
      if (FileUtilities.GetCharAt(value, 0, 728, 718) == '+')
        value = PageSettings2.SkipChars(value, 1, 78, 78);
      // Padding happens only when the value is shorter than xDigits. For example, with 2 integer
      // and 4 decimal digits, "1250" gets two padding pieces in front under omitLeadingZeros, or
      // two after it under omitTrailingZeros, before the split after the second character.
      if (ViewportController.ႤႥ(value, 957, 1007) < xDigits)
      {
        if (omitLeadingZeros)
        {
          for (int count = ViewportController.ႤႥ(value, 48, 98); count < xDigits; ++count)
            digits = PageEnumerator.JoinText(digits, StringDecoder.DecryptString2(920046647), 841, 833);
          digits = PageEnumerator.JoinText(digits, value, 682, 674);
        }
        if (omitTrailingZeros)
        {
          digits = PageEnumerator.JoinText(digits, value, 606, 598);
          for (int count = ViewportController.ႤႥ(value, 34, 112); count < xDigits; ++count)
            digits += StringDecoder.DecodeString(1390533455);
        }
      }
      else
      {
        digits = value;
      }
      // digits must hold at least xIntegerDigits characters here, or Substring throws.
      value = digits.Substring(0, xIntegerDigits) + StringDecoder.DecodeString4(978986890) + digits.Substring(xIntegerDigits);
      // The sign was removed above, so it is applied after parsing. This keeps "-" out of the
      // integer part during the split.
      return sign * double.Parse(value);
    }

    /// <summary>
    /// Same steps as ParseX, using the Y digit counts.
    /// </summary>
    private double ParseY(string value)
    {
      if (SortedCollection.ContainsText(value, StringDecoder.DecryptString2(920046649), 1011, 953))
        return RotatableMeshNode.ParseDouble(value, 821, 879);
      string digits = StringDecoder.DecodeString4(978986909);
      int sign = 1;
      if (FileUtilities.GetCharAt(value, 0, 199, 209) == '-')
      {
        sign = -1;
        value = PageSettings2.SkipChars(value, 1, 47, 47);
      }
      if (FileUtilities.GetCharAt(value, 0, 344, 334) == '+')
        value = PageSettings2.SkipChars(value, 1, 851, 851);
      if (ViewportController.ႤႥ(value, 658, 704) < yDigits)
      {
        if (omitLeadingZeros)
        {
          for (int count = ViewportController.ႤႥ(value, 353, 307); count < yDigits; ++count)
            digits = PageEnumerator.JoinText(digits, StringDecoder.DecodeString2(417595817), 719, 711);
          digits = PageEnumerator.JoinText(digits, value, 710, 718);
        }
        if (omitTrailingZeros)
        {
          digits = PageEnumerator.JoinText(digits, value, 654, 646);
          for (int count = ViewportController.ႤႥ(value, 903, 981); count < yDigits; ++count)
            digits += StringDecoder.DecodeString4(978986954);
        }
      }
      else
      {
        digits = value;
      }
      value = digits.Substring(0, yIntegerDigits) + StringDecoder.DecryptString2(920046649) + digits.Substring(yIntegerDigits);
      return sign * double.Parse(value);
    }

    /// <summary>
    /// Applies two text replacements to the parameters, then splits them on 'X'. Fields fill Width,
    /// Height and Depth in order, and missing trailing fields keep the builder's defaults; for
    /// example, "0.5X0.25" sets only Width 0.5 and Height 0.25.
    /// </summary>
    private PathBuilder4 ParseRoadShape(string text)
    {
      text = TextRendererBase.ReplaceText(TextRendererBase.ReplaceText(text, StringDecoder.DecodeString2(417595818), StringDecoder.DecodeText(1401822842), 276, 359), StringDecoder.DecodeText(1401822957), StringDecoder.DecodeString2(417595552), 803, 848);
      string[] strArray = ContourSet.SplitText(text, new char[1] { 'X' }, 79, 73);
      RoadBuilder roadBuilder = new RoadBuilder();
      roadBuilder.Width = RotatableMeshNode.ParseDouble(strArray[0], 311, 365);
      if (strArray.Length > 1)
        roadBuilder.Height = RotatableMeshNode.ParseDouble(strArray[1], 32, 122);
      if (strArray.Length > 2)
        roadBuilder.Depth = double.Parse(strArray[2]);
      return (PathBuilder4) roadBuilder;
    }

    /// <summary>
    /// Same layout as ParseRoadShape, with a fourth field stored in bar.
    /// </summary>
    private PathBuilder4 ParsePrismShape(string text)
    {
      text = TextRendererBase.ReplaceText(TextRendererBase.ReplaceText(text, StringDecoder.DecryptString3(871139980), StringDecoder.ResolveCachedString(1265196957), 663, 740), StringDecoder.ResolveCachedString(1265196904), StringDecoder.DecryptString3(871140242), 859, 808);
      string[] strArray = ContourSet.SplitText(text, new char[1] { 'X' }, 464, 470);
      PrismShape prismShape = new PrismShape();
      prismShape.Width = RotatableMeshNode.ParseDouble(strArray[0], 799, 837);
      if (strArray.Length > 1)
        prismShape.Height = RotatableMeshNode.ParseDouble(strArray[1], 692, 750);
      if (strArray.Length > 2)
        prismShape.Depth = double.Parse(strArray[2]);
      if (strArray.Length > 3)
        prismShape.bar = double.Parse(strArray[3]);
      return (PathBuilder4) prismShape;
    }

    /// <summary>
    /// Same layout, with a fourth field stored in BarLength.
    /// </summary>
    private PathBuilder4 ParseWedgeShape(string text)
    {
      text = TextRendererBase.ReplaceText(TextRendererBase.ReplaceText(text, StringDecoder.DecodeString3(1596659476), StringDecoder.DecodeString(1390533207), 284, 367), StringDecoder.DecodeString(1390533156), StringDecoder.DecodeString3(1596659218), 477, 430);
      string[] strArray = ContourSet.SplitText(text, new char[1] { 'X' }, 1016, 1022);
      WedgeShape wedgeShape = new WedgeShape();
      wedgeShape.Width = RotatableMeshNode.ParseDouble(strArray[0], 78, 20);
      if (strArray.Length > 1)
        wedgeShape.Height = RotatableMeshNode.ParseDouble(strArray[1], 396, 470);
      if (strArray.Length > 2)
        wedgeShape.Depth = double.Parse(strArray[2]);
      if (strArray.Length > 3)
        wedgeShape.BarLength = double.Parse(strArray[3]);
      return (PathBuilder4) wedgeShape;
    }

    /// <summary>
    /// Reads up to five 'X'-separated fields: Width, Height, Depth, BarDepth and Inset.
    /// </summary>
    private PathBuilder4 ParseStyledShape(string text)
    {
      text = TextRendererBase.ReplaceText(TextRendererBase.ReplaceText(text, StringDecoder.DecryptString(428063125), StringDecoder.DecodeString4(978986909), 177, 194), StringDecoder.DecodeString4(978986780), StringDecoder.DecryptString(428062858), 177, 194);
      string[] strArray = ContourSet.SplitText(text, new char[1] { 'X' }, 358, 352);
      StyledShape styledShape = new StyledShape();
      styledShape.Width = RotatableMeshNode.ParseDouble(strArray[0], 369, 299);
      if (strArray.Length > 1)
        styledShape.Height = RotatableMeshNode.ParseDouble(strArray[1], 557, 631);
      if (strArray.Length > 2)
        styledShape.Depth = RotatableMeshNode.ParseDouble(strArray[2], 416, 506);
      if (strArray.Length > 3)
        styledShape.BarDepth = double.Parse(strArray[3]);
      if (strArray.Length > 4)
        styledShape.Inset = double.Parse(strArray[4]);
      return (PathBuilder4) styledShape;
    }

    /// <summary>
    /// Returns the outline that region segments go into. It creates the first outline if Pages is
    /// empty, and starts a new one when the last outline holds a single large-arc segment, so that
    /// segment stays alone.
    /// </summary>
    private Outline2 GetCurrentOutline()
    {
      if (Pages.Count == 0)
      {
        Pages.Add(new Outline2());
        return Pages[Pages.Count - 1];
      }
      Outline2 outline = Pages[Pages.Count - 1];
      if (outline.Count == 1 && outline.Last.Value.IsLargeArc)
        Pages.Add(new Outline2());
      return Pages[Pages.Count - 1];
    }

    protected override void OnLoadCompleted()
    {
      // Empty outlines (such as the one opened after a region ends) are dropped here before
      // conversion.
      List<Polygon2> polygons = new List<Polygon2>();
      foreach (Outline2 outline in Pages)
      {
        if (outline.Count > 0)
          polygons.Add(outline.ToSegmentList());
      }
      // After splitting with filter 1 and merging connected pieces, Pages is rebuilt from the
      // results, so its earlier contents are replaced entirely.
      polygons = MeshExtensions.SplitByCriteria(polygons, (ItemFilter) 1);
      polygons = MeshExtensions.MergeConnected(polygons);
      Pages.Clear();
      foreach (Polygon2 polygon in polygons)
        Pages.Add(polygon.ToChain());
    }

    internal static void SaveText(string path, string contents, Encoding encoding, int key1, int key2)
    {
      // Writes contents with the given encoding, replacing any existing file at path.
      File.WriteAllText(path, contents, encoding);
    }

    internal static bool IsEmptyRect(ref Rect3D rect, int key1, int key2)
    {
      return rect.IsEmpty;
    }

    /// <summary>
    /// DateTime.ToBinary packs both the ticks and the Kind into the returned long.
    /// </summary>
    internal static long ToBinaryTicks(ref DateTime value, int key1, int key2)
    {
      return value.ToBinary();
    }

    internal static void ReleaseMonitor(object value, int key1, int key2)
    {
      // Monitor.Exit throws SynchronizationLockException if the calling thread does not hold the
      // lock on value.
      Monitor.Exit(value);
    }

    internal static Vector3D ScaleVector(Vector3D vector, double factor, int key1, int key2)
    {
      return vector * factor;
    }

    internal static System.Drawing.Color MakeColor(
      int red,
      int green,
      int blue,
      int key1,
      int key2)
    {
      // Alpha is fully opaque; each component must be 0 to 255 or FromArgb throws.
      return System.Drawing.Color.FromArgb(red, green, blue);
    }
  }
}
