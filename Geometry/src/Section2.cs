/*
 * Holds a named section: an array of doubles plus locked and option flags. The section can be read
 * from and written to a binary stream, or loaded from a text file of key=value lines. In the
 * binary form the name comes first, followed by tagged fields that end with a terminator tag. The
 * reader dispatches on each tag, so fields may come in any order. The enabled flag is only ever
 * written, through the default constructor and SetEnabled.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows.Controls;

namespace Geometry
{
  public class Section2
  {
    /// <summary>
    /// Left null by the default constructor until Read, LoadFile or SetValues supplies it.
    /// </summary>
    private double[] values;
    private string name;
    private bool locked;
    private bool option;
    private bool enabled;

    [SpecialName]
    public double[] Values()
    {
      return this.values;
    }

    [SpecialName]
    public void SetValues(double[] values)
    {
      this.values = values;
    }

    [SpecialName]
    public string Name()
    {
      return this.name;
    }

    /// <summary>
    /// The dash pattern the sheet parts stroke with: the section's values.
    /// </summary>
    public double[] GetPattern()
    {
      return this.Values();
    }

    /// <summary>
    /// The option flag, read and written beside locked; a solid section is stroked undashed.
    /// </summary>
    public bool IsSolid()
    {
      return this.option;
    }

    [SpecialName]
    public bool IsLocked()
    {
      return this.locked;
    }

    [SpecialName]
    public void SetLocked(bool locked)
    {
      this.locked = locked;
    }

    [SpecialName]
    public void SetEnabled(bool enabled)
    {
      this.enabled = enabled;
    }

    public Section2()
    {
      // Starts disabled with a default name, and values stays null.
      this.enabled = false;
      this.name = StringDecoder.DecodeString2(673209530);
    }

    public Section2(string name, double[] values, bool flag = false)
    {
      // Both flags start false here. The third parameter does not affect the result.
      this.values = values;
      this.name = name;
      this.locked = false;
      this.option = false;
    }

    public Section2(string name, double[] values, bool locked, bool option)
    {
      this.values = values;
      this.name = name;
      this.locked = locked;
      this.option = option;
    }

    public void Read(BinaryReader reader)
    {
      // The name precedes every tag. Read loops until the terminator tag and keeps any field that
      // no tag sets.
      this.name = Position3D.ReadText(reader, 650, 654);
      string tag = Position3D.ReadText(reader, 140, 136);
      // The first tag comes through Position3D.ReadText, but every later tag comes through
      // reader.ReadString.
      while (tag != StringDecoder.DecodeString(1266591484))
      {
        if (tag != null)
        {
          if (tag == StringDecoder.DecryptString(65597200))
          {
            this.locked = PririTra.Script.Drill.ReadBoolValue(reader, 577, 572);
          }
          else if (tag == StringDecoder.DecodeString5(1122166621))
          {
            this.option = PririTra.Script.Drill.ReadBoolValue(reader, 772, 889);
          }
          else if (tag == StringDecoder.DecodeString(1266591485))
          {
            // The count is read first, then exactly that many doubles are read into a fresh array.
            this.values = new double[SmoothingFilter.ReadInt(reader, 783, 877)];
            for (int index = 0; index < this.values.Length; ++index)
              this.values[index] = reader.ReadDouble();
          }
        }
        tag = reader.ReadString();
      }
    }

    public void Write(BinaryWriter writer)
    {
      // Writes the name, locked, option, the count and then each value, and closes with the
      // terminator string. values must be non-null here, or reading Length throws.
      PageSettings2.WriteString(writer, this.name, 490, 422);
      PointSerializer.WriteBool(writer, StringDecoder.ResolveString(1296867026), this.locked);
      PointSerializer.WriteBool(writer, StringDecoder.DecodeString2(673209495), this.option);
      PointSerializer.WriteInt(writer, StringDecoder.Decode(1825513588), this.values.Length);
      for (int index = 0; index < this.values.Length; ++index)
        ColorSchemeUpdater.WriteValue(writer, this.values[index], 296, 295);
      writer.Write(StringDecoder.DecryptString(65597201));
    }

    public void LoadFile(string path)
    {
      string line = null;
      StreamReader streamReader = null;
      try
      {
        // If opening the file throws, streamReader stays null and the finally block skips Close.
        streamReader = new StreamReader(path);
        while ((line = ItemInserter.ReadLine(streamReader)) != null)
        {
          // Each line is normalised by a replace, a strip and a trim before it is split on '='.
          line = TextFormatter.Replace(line, StringDecoder.ResolveString(1296867022), StringDecoder.DecodeString3(1419167300), 448, 424);
          line = PririTra.Script.CadScriptInterface.TrimText(PathHelper.Strip(line, StringDecoder.DecodeString2(673209502)), 824, 893);
          string[] fields = ShapeState.SplitText(line, new char[1]{ '=' }, 97, 7);
          // Lines that do not yield exactly two fields, such as blank lines, are skipped.
          if (fields.Length != 2)
            continue;
          fields[0] = PririTra.Script.CadScriptInterface.TrimText(fields[0], 921, 988);
          fields[1] = PririTra.Script.CadScriptInterface.TrimText(fields[1], 928, 997);
          string key;
          if ((key = fields[0]) != null)
          {
            // Keys are checked against a fixed set. A line with an unmatched key changes nothing.
            if (key == StringDecoder.ResolveString(1296867058))
            {
              this.name = fields[1];
              continue;
            }
            if (key == StringDecoder.Decode(1825513587))
            {
              this.locked = ValueConverter2.ParseBool(fields[1], false);
              continue;
            }
            if (key == StringDecoder.ResolveString2(2082973704))
            {
              this.option = ValueConverter2.ParseBool(fields[1], false);
              continue;
            }
            if (key == StringDecoder.DecodeString(1266591483))
            {
              // The values line is split on spaces, and each part goes through ParseDouble with
              // 1.0 as its second argument, replacing the whole array.
              string[] parts = ShapeState.SplitText(fields[1], new char[1]
              {
                ' '
              }, 134, 224);
              this.values = new double[parts.Length];
              for (int index = 0; index < parts.Length; ++index)
                this.values[index] = ValueConverter2.ParseDouble(parts[index], 1.0);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception ends the read. The log message joins seven pieces, among them the name
        // read so far, the exception text and the path. Fields set before the failure keep their
        // new values.
        string[] message = new string[7]
        {
          StringDecoder.DecodeString2(673209494),
          this.name,
          StringDecoder.DecryptString(65597214),
          ex.Message,
          StringDecoder.DecryptString(65597215),
          path,
          StringDecoder.ResolveString(1296867050)
        };
        Logger.Log(new object[1]
        {
          string.Concat(message)
        });
      }
      finally
      {
        // Closes the file whether reading finished or failed.
        if (streamReader != null)
          streamReader.Close();
      }
    }

    [SecuritySafeCritical]
    static Section2()
    {
      Bootstrap.Initialize();
    }

    /// <summary>
    /// Appends the column to the WPF column collection. key1 and key2 play no part in the result.
    /// </summary>
    internal static void AddColumn(ColumnDefinitionCollection columns, ColumnDefinition column, int key1, int key2)
    {
      columns.Add(column);
    }
  }
}
