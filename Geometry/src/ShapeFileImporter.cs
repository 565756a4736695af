/*
 * Reads a text file of two-letter commands terminated by ';', tracks a current x/y position and a
 * pen state, and turns each pen-down run of coordinates into PathShape objects that AddPath hands
 * to the builder's active layer. Import times and wraps Parse, and Parse pulls commands through
 * ReadCommand and splits their arguments with SplitValues. AddPath cuts oversized paths into
 * chunks, colors each node with the current color and chains it to the previously handled node
 * through lastNode. After parsing, every layer in the builder is scaled by a unit-dependent factor
 * and each node is finished. The static helpers at the end branch on the XOR of their two integer
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using TORVITRO;
using System.Windows.Forms;
using SD = System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Documents;
namespace Geometry
{
    /// <summary>
    /// 機械コード読込クラス
    /// </summary>
    public class ShapeFileImporter
    {
        /// <summary>
        /// 部品一覧
        /// </summary>
        private ElementList parts;
        /// <summary>
        /// 出力設定関連
        /// </summary>
        private BufferManager bufferManager;
        /// <summary>
        /// 取込先データ
        /// </summary>
        private CurvePathBuilder builder;
        /// <summary>
        /// 直前に追加した指令
        /// </summary>
        private PathNode lastNode;
        /// <summary>
        /// Gコード
        /// </summary>
        private string gcode;
        /// <summary>
        /// Gコード文字色
        /// </summary>
        private System.Windows.Media.Color color;
        /// <summary>
        /// Gコード単位
        /// </summary>
        private TORVITRO.GraphicsUnit unit;
        /// <summary>
        /// 部品番号
        /// </summary>
        private int partNumber;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="builder">取込先データ</param>
        /// <param name="bufferManager">出力設定関連</param>
        public ShapeFileImporter(CurvePathBuilder builder, BufferManager bufferManager)
        {
            this.parts = builder.Parts;
            this.bufferManager = bufferManager;
            this.builder = builder;
            this.color = StrokeRenderer.SelectNamedColor(0xC0, 0xf3);
            // The unit is read as an integer setting with default 1 and cast to GraphicsUnit.
            // Parse only tells Millimeter apart from every other value when it picks the scale
            // factor.
            this.unit = (TORVITRO.GraphicsUnit)PropertyBag2.Instance.GetIntOrDefault(StringDecoder.DecryptString(428063196), 1);
            // partNumber numbers the chunks that AddPath creates. It keeps growing for the life of
            // this importer, so chunk numbers from repeated imports on the same instance do not
            // restart.
            this.partNumber = 0;
        }

        /// <summary>
        ///  実行
        /// </summary>
        public void Import(string fileName)
        {
            // The wait state is entered before Parse and left after it. Only the elapsed time of
            // Parse is passed to FileLogger.
            AppPaths.BeginWait(false);

            HighResolutionTimer timer = new HighResolutionTimer();
            timer.Start();

            Parse(fileName);

            timer.Stop();
            FileLogger.Acknowledge(timer.Elapsed);

            AppPaths.EndWait(false);
        }

        /// <summary>
        /// Gコード分析
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        private void Parse(string fileName)
        {
            // When this check fails, Parse ends at once, so nothing is added, scaled or finished.
            if (!ViewportController.FileExists(fileName, 794, 840))
            {
                return;
            }

            // reader is declared outside both try blocks so the finally can close it even when
            // reading or parsing throws.
            System.IO.StringReader reader = null;
            string command;
            // 座標
            double x = 0;
            double y = 0;
            // ペンアップ中かどうか
            bool penUp = true;
            PathNode path = null;
            int partIndex = 0;

            try
            {
                try
                {
                    this.gcode = ArcGeometry.ReadTextFile(fileName, 39, 66);
                    reader = new System.IO.StringReader(this.gcode);

                    // 1行分を取得
                    command = this.ReadCommand(reader);
                    while (command != null)
                    {
                        ControlHelpers.Initialize();

                        // Commands that fail this length check are skipped without changing the
                        // position, the pen state or the open path.
                        if (ViewportController.GetLength(command, 929, 1011) >= 2)
                        {
                            // 行コードと指令本体の取得
                            string code = Facet.ToUpperText(ColorTextBox.SubstringOrRemove(command, 0, 2, 411, 451), 37, 64);
                            string body = BranchGenerator.TrimText(PageSettings2.SkipChars(command, 2, 621, 621), 831, 866);

                            if (code != null)
                            {
                                string[] values;

                                // This branch only replaces this.color. AddPath applies the color
                                // when a path is flushed, so a color command also affects a path
                                // that is already open when the command appears.
                                if (PolylineVisual3D.StringEquals(code, StringDecoder.DecryptString(428063201), 817, 859))
                                {
                                    // 文字色の指定
                                    if (body == StringDecoder.DecryptString4(1188681633))
                                    {
                                        this.color = Marker.ResolveColor(192, 188);
                                    }
                                    else if (body == StringDecoder.ResolveCachedString(1265196691))
                                    {
                                        this.color = OperationList.GetColor(1016, 903);
                                    }
                                    else if (body == StringDecoder.DecodeString4(978986515))
                                    {
                                        this.color = FileUtilities.ColorFromCode(421, 431);
                                    }
                                    else if (body == StringDecoder.DecodeString2(417595477))
                                    {
                                        this.color = PageCache.GetColor(978, 1016);
                                    }
                                    else if (body == StringDecoder.DecodeString3(1596659486))
                                    {
                                        this.color = PageCache.GetColor(681, 644);
                                    }
                                    else if (body == StringDecoder.DecryptString4(1188681267))
                                    {
                                        this.color = StrokeRenderer.SelectNamedColor(489, 466);
                                    }
                                    else if (body == StringDecoder.ResolveCachedString(1265196781))
                                    {
                                        this.color = PageCache.GetColor(504, 470);
                                    }
                                    else
                                    {
                                        // An unrecognized body falls back to a fixed color instead
                                        // of keeping the previous one.
                                        this.color = StrokeRenderer.SelectNamedColor(254, 205);
                                    }
                                }
                                else if (PolylineVisual3D.StringEquals(code, StringDecoder.DecodeString(1390533588), 850, 824))
                                {
                                    // 部品終了
                                    if (path != null)
                                    {
                                        // The open path is flushed before the position is reset.
                                        // The end command's two values, if present, become the new
                                        // absolute position, and the pen is then lifted.
                                        this.AddPath(path, partIndex);
                                        path = null;
                                    }

                                    values = this.SplitValues(body);
                                    if (values.Length >= 2)
                                    {
                                        x = ValueConverter.ToDouble(values[0], 0d);
                                        y = ValueConverter.ToDouble(values[1], 0d);
                                    }

                                    penUp = true;
                                }
                                else if (PolylineVisual3D.StringEquals(code, StringDecoder.DecryptString4(1188681264), 144, 250)
                                    || PolylineVisual3D.StringEquals(code, StringDecoder.DecryptString3(871139861), 116, 30)
                                    || PolylineVisual3D.StringEquals(code, StringDecoder.DecodeString4(978986732), 633, 531))
                                {
                                    // 部品開始
                                    if (penUp && PolylineVisual3D.StringEquals(code, StringDecoder.DecodeString3(1596659568), 514, 616))
                                    {
                                        penUp = false;
                                        partIndex = 0;
                                        // The first point is the position before this command's
                                        // own values are applied. From (0,0), a start command with
                                        // absolute values 5,5 yields the points (0,0) and then
                                        // (5,5).
                                        path = new PathShape(StringDecoder.DecodeString2(417595552), this.bufferManager, true);
                                        path.AddCoordinates(x, y, 0d);
                                    }

                                    values = this.SplitValues(body);
                                    if (values.Length >= 2)
                                    {
                                        // 移動データの抽出
                                        if (PolylineVisual3D.StringEquals(code, StringDecoder.DecryptString2(920046755), 322, 296))
                                        {
                                            x += ValueConverter.ToDouble(values[0], 0d);
                                            y += ValueConverter.ToDouble(values[1], 0d);
                                        }
                                        else
                                        {
                                            x = ValueConverter.ToDouble(values[0], 0d);
                                            y = ValueConverter.ToDouble(values[1], 0d);
                                        }

                                        // penUp being false means path is non-null: the pen is
                                        // only lowered where a path is created, and it is raised
                                        // where the path is flushed and set to null.
                                        if (!penUp)
                                        {
                                            // values[2] holds everything after the second value,
                                            // so the loop below consumes any further coordinate
                                            // pairs in the same command.
                                            body = values[2];

                                            // 座標の追加
                                            while (true)
                                            {
                                                // Each pass first adds the current position and then
                                                // reads the next pair from the remainder.
                                                path.AddCoordinates(x, y, 0d);

                                                if ((body == null) || (ViewportController.GetLength(body, 493, 447) <= 0))
                                                {
                                                    break;
                                                }

                                                values = this.SplitValues(body);
                                                // When the first value read from the remainder is
                                                // empty, the position does not change. body is
                                                // replaced by a constant from StringDecoder, and the
                                                // bottom check then decides whether the loop
                                                // continues.
                                                if (ViewportController.GetLength(values[0], 7, 85) < 1)
                                                {
                                                    body = StringDecoder.DecodeString2(417595552);
                                                }
                                                else
                                                {
                                                    // A separate code comparison decides whether these
                                                    // further pairs are relative.
                                                    if (PolylineVisual3D.StringEquals(code, StringDecoder.DecodeString4(978986514), 166, 204))
                                                    {
                                                        x += ValueConverter.ToDouble(values[0], 0d);
                                                        y += ValueConverter.ToDouble(values[1], 0d);
                                                    }
                                                    else
                                                    {
                                                        x = ValueConverter.ToDouble(values[0], 0d);
                                                        y = ValueConverter.ToDouble(values[1], 0d);
                                                    }

                                                    body = values[2];
                                                    // When nothing follows this pair, the bottom check
                                                    // ends the loop before it reaches its top again, so
                                                    // the final point is added here instead.
                                                    if (string.IsNullOrEmpty(body))
                                                    {
                                                        path.AddCoordinates(x, y, 0d);
                                                    }
                                                }

                                                if ((body == null) || (ViewportController.GetLength(body, 642, 720) <= 0))
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        command = this.ReadCommand(reader);
                    }

                    // 最後の部品
                    if (path != null)
                    {
                        this.AddPath(path, partIndex);
                        path = null;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while reading or parsing is only logged. Paths already handed to
                    // AddPath stay, but an open path that has not been flushed is dropped. Scaling
                    // and finishing below still run.
                    FileLogger.Acknowledge(ex.ToString());
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // 単位の換算
            double scale = (this.unit == TORVITRO.GraphicsUnit.Millimeter) ? 0.025f : 0.0009842f;

            // The factor is 0.025 for Millimeter and 0.0009842 otherwise, a ratio of about 25.4,
            // so a raw value of 400 becomes 10 or about 0.394. Every layer in builder.Parts is
            // passed with the same factor for both axes, including items that were there before
            // this import.
            foreach (Layer3 layer in this.builder.Parts)
            {
                this.builder.TranslateItems(layer.ToList(), scale, scale);
            }

            foreach (Layer3 layer in this.builder.Parts)
            {
                foreach (PathNode node in layer)
                {
                    // Finish runs on every node of every layer, and only after all layers have
                    // been scaled.
                    node.Finish();
                }
            }
        }

        /// <summary>
        /// Gコードを取得する
        /// </summary>
        /// <returns>Gコード</returns>
        private string ReadCommand(System.IO.StringReader reader)
        {
            int ch = -1;
            // str starts from a constant from StringDecoder, and the command's characters are
            // appended to it.
            string str = StringDecoder.DecryptString2(920046895);

            // 1文字目を取得
            ch = TickerControl.ReadChar(reader, 933, 905);

            // End of input before any character returns null, which ends the command loop in
            // Parse.
            if (ch == -1)
            {
                return null;
            }

            // CR and LF are dropped wherever they appear, so a command may span several lines. The
            // first character is appended without a ';' check, so for input 'A;;B;' the second
            // command returned is ';B'.
            if ((ch != '\n') && (ch != '\r'))
            {
                str = PageEnumerator.ConcatValues(str, (char)ch, 181, 251);
            }

            // 区切り文字までを取得
            while (true)
            {
                ch = TickerControl.ReadChar(reader, 692, 664);
                // Reaching end of input before a ';' returns null. A last command with no
                // terminating ';' is therefore discarded.
                if (ch == -1)
                {
                    return null;
                }

                // The ';' ends the command and is not included in the returned text.
                if (ch == ';')
                {
                    return str;
                }

                if ((ch != '\n') && (ch != '\r'))
                {
                    str = string.Concat(str, (char)ch);
                }
            }
        }

        /// <summary>
        /// Gコード編集
        /// </summary>
        /// <param name="text">Gコード</param>
        /// <returns>分割されたGコード</returns>
        private string[] SplitValues(string text)
        {
            // Null or zero-length text yields an empty array. Parse checks the array length before
            // indexing, except in the coordinate loop, where the body has already been checked as
            // non-empty.
            if (text == null)
            {
                return new string[0];
            }

            if (ViewportController.GetLength(text, 755, 673) == 0)
            {
                return new string[0];
            }

            // Any other text yields exactly three entries. Each entry is seeded with a constant
            // from StringDecoder and the scanned characters are appended to it, so an entry with
            // no characters keeps only its seed.
            string[] values = new string[]
            {
                StringDecoder.DecodeString4(978986909),
                StringDecoder.ResolveCachedString(1265196957),
                StringDecoder.DecryptString4(1188681552)
            };

            int index = 0;

            // 1つ目の値
            while ((index < ViewportController.GetLength(text, 218, 136))
                && (FileUtilities.GetCharAt(text, index, 226, 244) != ',')
                && (FileUtilities.GetCharAt(text, index, 987, 973) != ' '))
            {
                values[0] = PageEnumerator.ConcatValues(values[0], FileUtilities.GetCharAt(text, index, 93, 75), 43, 101);
                index++;
            }

            // 区切り文字の読み飛ばし
            while ((index < ViewportController.GetLength(text, 984, 906))
                && ((FileUtilities.GetCharAt(text, index, 95, 73) == ',') || (FileUtilities.GetCharAt(text, index, 174, 184) == ' ')))
            {
                index++;
            }

            // 2つ目の値
            while ((index < text.Length)
                && (FileUtilities.GetCharAt(text, index, 19, 5) != ',')
                && (FileUtilities.GetCharAt(text, index, 702, 680) != ' '))
            {
                values[1] = string.Concat(values[1], text[index]);
                index++;
            }

            // 残りの値
            index++;
            // When nothing follows the skipped character, values[2] keeps its seed.
            if (index < text.Length)
            {
                values[2] = text.Substring(index);
            }

            return values;
        }

        /// <summary>
        /// 指令をNC管理に管理追加する
        /// </summary>
        /// <param name="node">指令</param>
        /// <param name="index">部品内の番号</param>
        private void AddPath(PathNode node, int index)
        {
            // 1指令あたりの最大点数
            int maxCount = BufferManager.MaxIndexCount / 4;
            // 追加先のレイヤー
            Layer3 layer = builder.ActiveChild;

            // An empty path returns before any coloring or chaining, so lastNode is left
            // unchanged.
            if (node.GetPointSet().Count <= 0)
            {
                return;
            }

            // Only PathShape nodes are split. A larger node of any other type is neither split nor
            // passed to ApplyHostCanvas, though the color and chaining steps below still run on
            // it.
            if (node.GetPointSet().Count > maxCount)
            {
                // Gコード分割
                if (node is PathShape)
                {
                    // Each chunk copies up to maxCount points from the front. While more points
                    // remain, maxCount - 1 of them are removed, so consecutive chunks share their
                    // boundary point. With maxCount 100 and 250 points, the chunks hold 100, 100
                    // and 52 points, and 151, then 52, then 0 points remain.
                    while (node.GetPointSet().Count > 0)
                    {
                        string name = StringDecoder.DecryptString2(920046754);
                        // partNumber is post-incremented, so the first chunk made by an importer
                        // uses 0 as its number.
                        int number = this.partNumber++;

                        // 指令の生成
                        PathShape part = new PathShape(PageEnumerator.JoinText(name, number.ToString(), 278, 286), this.bufferManager, true);
                        part.GetPointSet().AddRange(node.GetPointSet().GetRange(0, MarkerComparer.MinOf(node.GetPointSet().Count, maxCount, 316, 322)));

                        // 指令の削除
                        node.GetPointSet().RemoveRange(0, (node.GetPointSet().Count <= maxCount) ? node.GetPointSet().Count : (maxCount - 1));
                        // Each chunk is passed to ApplyHostCanvas with the active layer. The
                        // emptied original node is not, but the steps after this block still color
                        // it, may disable it and chain it.
                        part.ApplyHostCanvas(layer);
                    }
                }
            }
            else if (node.GetPointSet().Count == 1)
            {
                // 1点のみの指令
                if ((node is ConnectorShape) || (node is BallNode) || (node is ArcShape2) || (node is TextElement))
                {
                    node.ApplyHostCanvas(layer);
                }
            }
            else if (!(node is SweepShape) || ((node as SweepShape).GetOpacity() > 0d))
            {
                // 指令を追加する
                node.ApplyHostCanvas(layer);
            }
            else
            {
                ConnectorShape connector = new ConnectorShape(node.GetName(), this.bufferManager, true);
                connector.SetFillColor(node.GetFillColor());
                connector.AddPoint2(node.GetPointSet().ToArray());
                connector.ApplyHostCanvas(layer);
            }

            // The node is disabled when ColorsDiffer reports a difference between the current
            // color and the active layer's fill color. The check is made before that color is
            // applied to the node.
            if (ChartModel.ColorsDiffer(this.color, layer.FillColor, 469, 445))
            {
                node.SetEnabled(false);
            }

            // 指令の文字色を設定
            node.SetFillColor(this.color);

            // Each handled node is given the previously handled one through Detach and then
            // becomes lastNode, so the chain follows the order in which Parse flushed paths.
            // lastNode carries over between imports on the same instance.
            node.Detach(this.lastNode);
            this.lastNode = node;
        }

        /// <summary>
        /// The runtime runs this before the first instance is created or any static member is used.
        /// StringDecoder is therefore initialized before the constructor and Parse call its
        /// methods.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        static ShapeFileImporter()
        {
            StringDecoder.Initialize();
        }

        /// <summary>
        /// 文字列が指定された文字列で始まる、または終わるかを判定する
        /// </summary>
        /// <param name="text">文字列</param>
        /// <param name="value">比較する文字列</param>
        /// <param name="key1">分岐数値</param>
        /// <param name="key2">分岐数値</param>
        /// <returns>判定結果</returns>
        internal static Boolean MatchesAffix(String text, String value, Int32 key1, Int32 key2)
        {
            // When key1 XOR key2 is 0x3B the test is EndsWith, and 0x3A and every other value use
            // StartsWith. Both calls are the culture-sensitive single-argument overloads.
            switch (key2 ^ key1)
            {
                case 0x3A:
                    return text.StartsWith(value) == true;

                case 0x3B:
                    return text.EndsWith(value) == true;
            }
            return text.StartsWith(value) == true;
        }

        /// <summary>
        /// ボタンクリックイベントを削除する
        /// </summary>
        /// <param name="button">ボタン</param>
        /// <param name="handler">ボタンクリックイベント</param>
        /// <param name="key1">分岐数値</param>
        /// <param name="key2">分岐数値</param>
        internal static void RemoveClickHandler(
            System.Windows.Controls.Primitives.ButtonBase button
            , System.Windows.RoutedEventHandler handler
            , Int32 key1
            , Int32 key2)
        {
            // Every XOR value leads to the same single removal of handler from the Click event.
            switch (key2 ^ key1)
            {
                // ボタンクリックイベントを削除する
                case 0x5B:
                    button.Click -= handler;
                    return;

                default:
                    break;
            }
            button.Click -= handler;
        }

        /// <summary>
        /// プロパティの値を取得する
        /// </summary>
        /// <param name="property">プロパティ情報</param>
        /// <param name="target">対象オブジェクト</param>
        /// <param name="flags">バインディングフラグ</param>
        /// <param name="binder">バインディング</param>
        /// <param name="index">インデックス</param>
        /// <param name="culture">カルチャ情報</param>
        /// <param name="key1">分岐数値</param>
        /// <param name="key2">分岐数値</param>
        /// <returns>プロパティの値</returns>
        internal static Object GetPropertyValue(
            System.Reflection.PropertyInfo property,
            Object target,
            System.Reflection.BindingFlags flags,
            System.Reflection.Binder binder,
            Object[] index,
            System.Globalization.CultureInfo culture,
            Int32 key1,
            Int32 key2)
        {
            // Every XOR value reads the property with the same arguments. index is only needed for
            // indexed properties and may be null for ordinary ones.
            switch (key2 ^ key1)
            {
                case 0x5F:
                    return property.GetValue(target, flags, binder, index, culture);
                default:
                    break;
            }
            return property.GetValue(target, flags, binder, index, culture);
        }
    }
}
