/*
 * Holds the settings for one tool and links them to a tool in the shared ItemCollection2.Instance
 * collection through the label kept in target. An editing grid reaches 18 of the fields by number
 * through SetValueAt, GetValueAt, GetFieldName and GetFieldCount, and the IFontProvider members
 * forward to these. Choosing a target through field 1 loads several values from the matching
 * MillCutter. The settings persist in two ways. One is a binary stream that uses either a fixed
 * version-1000 layout or keyed records ending in a terminator key. The other is a sectioned
 * settings file read and written through DialogService. Both formats can also carry the linked
 * cutter and add it to the shared collection when loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Media;
using TORVITRO.Cam;

namespace Geometry {
	/// <summary>
	/// Every indexed read or write goes through the numbered switches below, so a new field needs a
	/// case in SetValueAt, GetValueAt and GetFieldName, and an update to the count of 18.
	/// </summary>
	public class ToolSettings : IPathElement {
		string label;
		string description;
		/// <summary>
		/// Position of the linked tool within ItemCollection2.Instance when set through field 1,
		/// but taken from the cutter's GetOrder when loaded from a settings file.
		/// </summary>
		int index;
		/// <summary>
		/// Label of the linked tool. It is matched against GetLabel of the items in
		/// ItemCollection2.Instance and passed to FindTool.
		/// </summary>
		string target;
		double flow;
		double pressure;
		double temperature;
		double mass;
		double density;
		double speed;
		bool isActive;
		CoolingType cooling;
		double volume;
		bool isEnabled;
		double humidity;
		double angle;
		string code;
		string tag;
		/// <summary>
		/// Decides whether field 5 (depth) is listed by GetEnabledIndexes or by GetVisibleIndexes.
		/// </summary>
		double offset;
		double depth;
		/// <summary>
		/// Multicast delegate fields changed only through the compare-exchange loops below, never
		/// by a plain assignment.
		/// </summary>
		EventHandler changed;
		EventHandler updated;

		public string GetLabel() { return label; }
		public void SetLabel(string value) { this.label = value; }
		public void SetDescription(string value) { this.description = value; }

		public int GetIndex() { return index; }
		public void SetIndex(int value) { index = value; }
		public string GetTarget() { return target; }
		public double GetFlow() { return flow; }
		public void SetFlow(double value) { flow = value; }
		public double GetPressure() { return pressure; }
		public void SetPressure(double value) { pressure = value; }
		public double GetTemperature() { return temperature; }
		public void SetTemperature(double value) { temperature = value; }
		public double GetMass() { return mass; }
		public void SetMass(double value) { this.mass = value; }
		public double GetDensity() { return density; }
		public void SetDensity(double value) { this.density = value; }
		public double GetSpeed() { return speed; }
		public void SetSpeed(double value) { speed = value; }
		public bool GetIsActive() { return isActive; }
		public void SetIsActive(bool value) { isActive = value; }
		public CoolingType GetCooling() { return cooling; }
		public void SetCooling(CoolingType value) { cooling = value; }
		public double GetVolume() { return volume; }
		public void SetVolume(double value) { this.volume = value; }
		public bool GetIsEnabled() { return isEnabled; }
		public void SetIsEnabled(bool value) { isEnabled = value; }
		public double GetHumidity() { return humidity; }
		public void SetHumidity(double value) { this.humidity = value; }
		public string GetCode() { return code; }
		public string GetTag() { return tag; }
		public double GetAngle() { return angle; }
		public double GetDepth() { return depth; }
		public double GetOffset() { return offset; }

		/// <summary>
		/// Lock-free add: the loop combines the handler with the delegate it read and stores the
		/// result only if the field still holds that delegate. If another thread swapped it in
		/// between, CompareExchange returns the newer delegate and the loop retries with it. Remove
		/// works the same way, and removing a handler that is not present leaves the list as it
		/// was.
		/// </summary>
		public void AddChangedHandler(EventHandler handler) { EventHandler previous, current = changed; do { previous = current; current = Interlocked.CompareExchange(ref changed, (EventHandler)Delegate.Combine(previous, handler), previous); } while (current != previous); }
		public void RemoveChangedHandler(EventHandler handler) { EventHandler previous, current = changed; do { previous = current; current = Interlocked.CompareExchange(ref changed, (EventHandler)Delegate.Remove(previous, handler), previous); } while (current != previous); }
		public void AddUpdatedHandler(EventHandler handler) { EventHandler previous, current = updated; do { previous = current; current = Interlocked.CompareExchange(ref updated, (EventHandler)Delegate.Combine(previous, handler), previous); } while (current != previous); }
		public void RemoveUpdatedHandler(EventHandler handler) { EventHandler previous, current = updated; do { previous = current; current = Interlocked.CompareExchange(ref updated, (EventHandler)Delegate.Remove(previous, handler), previous); } while (current != previous); }

		/// <summary>
		/// Handlers run synchronously on the calling thread, with this instance as sender and
		/// EventArgs.Empty.
		/// </summary>
		protected virtual void RaiseChanged() { if (changed != null) changed(this, EventArgs.Empty); }
		protected virtual void RaiseUpdated() { if (updated != null) updated(this, EventArgs.Empty); }
		/// <summary>
		/// Only the updated event is raised here, and changed handlers are not invoked.
		/// </summary>
		public void RaiseAll(){ this.RaiseUpdated(); }

		/// <summary>Initializes a new instance of the <see cref="ToolSettings"/> class.</summary>
		public ToolSettings() {
			// Only humidity, angle, offset and depth are zeroed explicitly, and the other numeric
			// fields start at the CLR default of zero. Because offset starts at 0, a fresh
			// instance reports field 5 as enabled and not visible.
			label = StringDecoder.DecryptString(1890623625);
			description = StringDecoder.DecodeString2(1906432652);
			humidity = 0;
			code = StringDecoder.DecodeString4(1467998781);
			tag = StringDecoder.DecryptString2(687115555);
			target = StringDecoder.ResolveString(1017064632);
			angle = 0;
			offset = 0;
			depth = 0;
		}
		/// <summary>Returns a deep copy of this object.</summary>
		public ToolSettings Clone() {
			// Label is set directly because no index maps to it, and every other value passes
			// through the indexed setters, so their rules apply to the copy. Order matters: index
			// 1 selects the target and loads flow, temperature, mass, speed and isActive from the
			// cutter. Indexes 2, 3, 6, 10 and 11 then overwrite these with the source's own
			// values. With an empty tool collection, GetValueAt(1) returns null, and the copy
			// keeps the constructor's target.
			ToolSettings copy = new ToolSettings();
			copy.label = this.label;
			for (int i = 0; i < this.GetFieldCount(); ++i) copy.SetValueAt(i, this.GetValueAt(i));
			return copy;
		}
		/// <summary>Copies all the data from another object of the same type into this one.</summary>
		/// <param name="source">Source object to copy from.</param>
		public void CopyFrom(ToolSettings source) {
			// Works like Clone, but into this instance and without copying label. A null source
			// throws a NullReferenceException at the first GetValueAt call.
			for (int i = 0; i < this.GetFieldCount(); ++i) this.SetValueAt(i, source.GetValueAt(i));
		}

		/// <summary>
		/// Example: offset 0 gives [5], and offset 2.5 gives an empty array.
		/// </summary>
		public virtual int[] GetEnabledIndexes() {
			List<int> indexes = new List<int>();
			if (offset == 0) indexes.Add(5);
			return indexes.ToArray();
		}
		/// <summary>
		/// Example: offset 2.5 gives [5], and offset 0 or any negative offset gives an empty array.
		/// A negative offset therefore leaves field 5 in neither list.
		/// </summary>
		public virtual int[] GetVisibleIndexes() {
			List<int> indexes = new List<int>();
			if (offset > 0) indexes.Add(5);
			return indexes.ToArray();
		}

		/// <summary>Sets the field at the specified index.</summary>
		/// <param name="fieldIndex">The field index.</param>
		/// <param name="value">An object of the kind returned by GetValueAt(fieldIndex).</param>
		public bool SetValueAt(int fieldIndex, object value) {
			// Values for fields 1, 12, 16 and 17 must be arrays whose element 0 is the chosen
			// text, the same shape GetValueAt returns. Field 0 needs a string, and any other type
			// throws an InvalidCastException. An index outside 0..17 changes nothing.
			switch (fieldIndex) {
				case 0: this.description = (string) value; break;
				case 1: {
					// A null value, which GetValueAt(1) returns for an empty tool collection,
					// leaves target and the cutter-derived fields untouched.
					if (value == null) break;
					this.target = (string) ((Array) value).GetValue(0);
					// Linear search that stops at the first item whose label equals the new
					// target. If no label matches, index keeps the value it had before this call.
					for (int i = 0; i < ItemCollection2.Instance.Count; ++i) {
						if (ItemCollection2.Instance[i].GetLabel() == this.target) { index = i; break; }
					}
					// The range checks keep the cast below within the collection. An item that is
					// not a MillCutter leaves every field except target and index unchanged.
					if (index < 0) break;
					if (index >= ItemCollection2.Instance.Count) break;
					if (!(ItemCollection2.Instance[index] is MillCutter)) break;
					MillCutter cutter = (MillCutter) ItemCollection2.Instance[index];
					// These values come from the selected cutter. The next indexed writes to
					// fields 2, 3, 6, 10 and 11 replace them.
					flow = cutter.GetDepth();
					temperature = cutter.GetOrder();
					mass = ((CamOperation) cutter).GetTolerance();
					speed = cutter.GetStepover();
					isActive = cutter.GetEnabled();
					break;
				}
				// The converted number passes through DrillToolpath2.GetAbsolute together with a
				// pair of constants that differs for each field. Fields 2, 3, 4, 5, 6 and 10 are
				// stored this way.
				case 2: flow = DrillToolpath2.GetAbsolute(ValueConverter2.ConvertToDouble(value, 0d), 934, 955); break;
				case 3: temperature = DrillToolpath2.GetAbsolute(ValueConverter2.ConvertToDouble(value, 0d), 593, 588); break;
				// Offset and depth pass their current value to ValueConverter2.ConvertToDouble as the second
				// argument, where the other fields pass 0.
				case 4: offset = DrillToolpath2.GetAbsolute(ValueConverter2.ConvertToDouble(value, offset), 952, 933); break;
				case 5: depth = DrillToolpath2.GetAbsolute(ValueConverter2.ConvertToDouble(value, depth), 823, 810); break;
				case 6: mass = DrillToolpath2.GetAbsolute(ValueConverter2.ConvertToDouble(value, 0d), 758, 747); break;
				// Pressure, density and humidity are stored as converted, without a GetAbsolute
				// step.
				case 7: pressure = ValueConverter2.ConvertToDouble(value, 0d); break;
				case 8: density = ValueConverter2.ConvertToDouble(value, 0d); break;
				case 9: humidity = ValueConverter2.ConvertToDouble(value, 0d); break;
				case 10: speed = DrillToolpath2.GetAbsolute(ValueConverter2.ConvertToDouble(value, 0d), 496, 493); break;
				case 11: isActive = ValueConverter2.ConvertToBoolean(value, false); break;
				case 12: {
					string text = (string) ((Array) value).GetValue(0);
					// The incoming text is compared with localized labels built from a prefix and
					// the upper-cased enum name, and None is tested first. If none of the three
					// labels match, cooling keeps its previous value.
					if (text == Localizer.Creator.LocalizeText(StringDecoder.DecryptString2(687115655) + TextFormatter.ToUpperText(CoolingType.None.ToString(), 927, 969))) cooling = CoolingType.None;
					else {
						if (text == Localizer.Creator.LocalizeText(StringDecoder.ResolveString(1017064492) + TextFormatter.ToUpperText(CoolingType.Mist.ToString(), 847, 793))) cooling = CoolingType.Mist;
						if (text == Localizer.Creator.LocalizeText(StringDecoder.DecryptString(1890623531) + TextFormatter.ToUpperText(CoolingType.Flood.ToString(), 163, 245))) cooling = CoolingType.Flood;
					}
					break;
				}
				// Stored as a magnitude: an input of -3.5 is kept as 3.5.
				case 13: volume = Math.Abs(ValueConverter2.ConvertToDouble(value, 0d)); break;
				case 14: isEnabled = ValueConverter2.ConvertToBoolean(value, false); break;
				case 15: {
					// Only angles in the half-open range [0, 90) are accepted. For example, 45 is
					// stored, while 90 or -1 leaves angle as it was.
					if (ValueConverter2.ConvertToDouble(value, 0d) < 0) break;
					if (ValueConverter2.ConvertToDouble(value, 0d) >= 90) break;
					angle = ValueConverter2.ConvertToDouble(value, 0d);
					break;
				}
				// Code and tag take element 0 of the array as their new value, and no check is
				// made against the theme list.
				case 16: code = (string) ((Array) value).GetValue(0); break;
				case 17: tag = (string) ((Array) value).GetValue(0); break;
			}
			// The result is false for every index, whether or not a field changed.
			return false;
		}
		/// <summary>Returns the value of the field at the specified index.</summary>
		public object GetValueAt(int fieldIndex) {
			// Numbers and flags come back boxed, and any index outside 0..17 yields null.
			switch (fieldIndex) {
				case 0: return description;
				case 1: {
					// The list holds the current target at slot 0 and each tool label after it.
					// For example, three tools give [target, label0, label1, label2].
					if (ItemCollection2.Instance.Count <= 0) return null;
					string[] items = new string[ItemCollection2.Instance.Count + 1];
					items[0] = StringDecoder.Decrypt(957506102);
					if (ItemCollection2.Instance.Count > 0) {
						items[0] = this.target;
						for (int i = 0; i < ItemCollection2.Instance.Count; ++i) items[i + 1] = ItemCollection2.Instance[i].GetLabel();
					}
					return items;
				}
				case 2: return flow;
				case 3: return temperature;
				case 4: return offset;
				case 5: return depth;
				case 6: return mass;
				case 7: return pressure;
				case 8: return density;
				case 9: return humidity;
				case 10: return speed;
				case 11: return isActive;
				case 12: {
					// Slot 0 is the localized current choice, followed by the three options in the
					// order None, Mist, Flood.
					string[] items = new string[4];
					items[0] = Localizer.Creator.LocalizeText(StringDecoder.Decrypt(957506195) + TextFormatter.ToUpperText(cooling.ToString(), 647, 721));
					items[1] = Localizer.Creator.LocalizeText(StringDecoder.DecodeString2(1906432530) + TextFormatter.ToUpperText(CoolingType.None.ToString(), 845, 795));
					items[2] = Localizer.Creator.LocalizeText(StringDecoder.DecodeString2(1906432530) + TextFormatter.ToUpperText(CoolingType.Mist.ToString(), 1018, 940));
					items[3] = Localizer.Creator.LocalizeText(StringDecoder.DecodeString2(1906432530) + TextFormatter.ToUpperText(CoolingType.Flood.ToString(), 460, 410));
					return items;
				}
				case 13: return volume;
				case 14: return isEnabled;
				case 15: return angle;
				case 16: {
					// Slot 0 holds the current code and slot 1 a fixed entry, and the display
					// names of the themes fill the slots from 2 onward. For example, three themes
					// give five entries. Field 17 builds the same shape around tag.
					string[] items = new string[ThemeList.Instance.Count + 2];
					for (int i = 0; i < items.Length - 2; ++i) items[i + 2] = ThemeList.Instance[i].GetDisplayName();
					items[1] = StringDecoder.ResolveString(1017064632);
					items[0] = code;
					return items;
				}
				case 17: {
					string[] items = new string[ThemeList.Instance.Count + 2];
					for (int i = 0; i < items.Length - 2; ++i) items[i + 2] = ThemeList.Instance[i].GetDisplayName();
					items[1] = StringDecoder.DecodeString3(1540053451);
					items[0] = tag;
					return items;
				}
				default: return null;
			}
		}
		///<summary>Returns the display name of the field at the specified index.</summary>
		public string GetFieldName(int fieldIndex) {
			// Indexes outside 0..17 return the same StringDecoder call that the constructor uses
			// for label.
			switch (fieldIndex) {
				case 0: return StringDecoder.DecodeString5(1434660560);
				case 1: return StringDecoder.DecryptString2(687115654);
				case 2: return StringDecoder.DecodeString(540082012);
				case 3: return StringDecoder.DecryptString(1890623528);
				case 4: return StringDecoder.Decrypt(957506194);
				case 5: return StringDecoder.DecodeString5(1434660561);
				case 6: return StringDecoder.DecryptString2(687115673);
				case 7: return StringDecoder.DecodeString(540082011);
				case 8: return StringDecoder.DecryptString(1890623529);
				case 9: return StringDecoder.Decrypt(957506189);
				case 10: return StringDecoder.DecodeString5(1434660562);
				case 11: return StringDecoder.DecryptString2(687115672);
				case 12: return StringDecoder.DecodeString(540082010);
				case 13: return StringDecoder.DecryptString(1890623526);
				case 14: return StringDecoder.Decrypt(957506188);
				case 15: return StringDecoder.DecodeString5(1434660563);
				case 16: return StringDecoder.DecryptString2(687115675);
				case 17: return StringDecoder.DecodeString(540082009);
				default: return StringDecoder.DecryptString(1890623625);
			}
		}
		///<summary>Returns the number of fields.</summary>
		public int GetFieldCount() { return 18; }

		/// <summary>
		/// Reports no pending changes in every case, and IFontProvider.IsModified returns this
		/// value.
		/// </summary>
		public bool HasChanges() { return false; }
		/// <summary>Returns the FontFamily to use for the label of the specified field, or null.</summary>
		public FontFamily GetFontFamily(int fieldIndex) { return null; }

		/// <summary>Loads the settings from the specified reader.</summary>
		public void ReadFrom(BinaryReader reader, int version) {
			// The version-1000 layout is positional, so the reads must keep exactly this order and
			// these types. Target, humidity, angle, offset, depth, code and tag are absent from
			// this layout and keep whatever values they held before the call.
			if (version == 1000) {
				this.label = reader.ReadString();
				this.description = reader.ReadString();
				index = reader.ReadInt32();
				flow = reader.ReadDouble();
				pressure = reader.ReadDouble();
				temperature = reader.ReadDouble();
				mass = reader.ReadDouble();
				density = reader.ReadDouble();
				speed = reader.ReadDouble();
				isActive = reader.ReadBoolean();
				cooling = (CoolingType) reader.ReadInt32();
				volume = reader.ReadDouble();
				isEnabled = reader.ReadBoolean();
				return;
			}
			// Any other version is read as keyed records: a key string, then a value whose type
			// depends on the key, until the terminator key. Known keys may come in any order. A
			// stream that ends before the terminator makes BinaryReader throw
			// EndOfStreamException.
			string key = reader.ReadString();
			while (key != StringDecoder.DecryptString(1890623522)) {
				if (key == StringDecoder.DecodeString5(1434660556)) this.label = reader.ReadString();
				else if (key == StringDecoder.DecodeString(540082008)) this.description = reader.ReadString();
				else if (key == StringDecoder.Decrypt(957506191)) index = reader.ReadInt32();
				else if (key == StringDecoder.DecryptString2(687115674)) this.target = reader.ReadString();
				else if (key == StringDecoder.DecryptString(1890623527)) flow = reader.ReadDouble();
				else if (key == StringDecoder.DecodeString5(1434660557)) pressure = reader.ReadDouble();
				else if (key == StringDecoder.DecodeString(540081991)) temperature = reader.ReadDouble();
				else if (key == StringDecoder.Decrypt(957506190)) mass = reader.ReadDouble();
				else if (key == StringDecoder.DecryptString2(687115677)) density = reader.ReadDouble();
				else if (key == StringDecoder.DecryptString(1890623524)) speed = reader.ReadDouble();
				else if (key == StringDecoder.DecodeString3(1540053356)) isActive = reader.ReadBoolean();
				else if (key == StringDecoder.Decrypt(957506185)) cooling = (CoolingType) reader.ReadInt32();
				else if (key == StringDecoder.ResolveString(1017064495)) volume = reader.ReadDouble();
				else if (key == StringDecoder.DecodeString5(1434660558)) isEnabled = reader.ReadBoolean();
				else if (key == StringDecoder.DecodeString6(224054138)) humidity = reader.ReadDouble();
				else if (key == StringDecoder.DecryptString2(687115660)) code = reader.ReadString();
				else if (key == StringDecoder.DecodeString2(1906432557)) tag = reader.ReadString();
				else if (key == StringDecoder.DecodeString(540081990)) angle = reader.ReadDouble();
				else if (key == StringDecoder.DecodeString4(1467998803)) offset = reader.ReadDouble();
				else if (key == StringDecoder.DecryptString(1890623525)) depth = reader.ReadDouble();
				else if (key == StringDecoder.DecodeString3(1540053357)) {
					// A tool record carries an Int32 kind before the tool data. Only the Mill kind
					// is read into a new MillCutter, which is added only when no tool with its
					// label exists, so an existing library entry wins.
					ToolType toolType = (ToolType) reader.ReadInt32();
					if (toolType == ToolType.Mill) {
						MillCutter cutter = new MillCutter();
						cutter.ReadBinary(reader);
						if (ItemCollection2.Instance.FindTool(((CamOperation) cutter).GetLabel()) == null) ItemCollection2.Instance.Add(cutter);
					}
				}
				key = reader.ReadString();
			}
		}

		/// <summary>Saves the settings to the specified writer.</summary>
		public void WriteTo(BinaryWriter writer) {
			// Every value is written with a key through BinaryHelper, which matches the
			// key-then-value reading in ReadFrom's non-1000 branch. Index is written here, but
			// offset, depth and the other later fields are missing from the version-1000 reader.
			BinaryHelper.WriteNamedString(writer, StringDecoder.Decrypt(957506095), this.label);
			BinaryHelper.WriteNamedString(writer, StringDecoder.DecodeString3(1540053358), this.description);
			BinaryHelper.WriteNamedInt32(writer, StringDecoder.DecryptString(1890623523), index);
			BinaryHelper.WriteNamedString(writer, StringDecoder.DecodeString4(1467998865), target);
			BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString(540081989), flow);
			BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString2(1906432556), pressure);
			BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecryptString2(687115676), temperature);
			BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString6(224054137), mass);
			BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString5(1434660559), density);
			BinaryHelper.WriteNamedDouble(writer, StringDecoder.ResolveString(1017064494), speed);
			BinaryHelper.WriteNamedBool(writer, StringDecoder.Decrypt(957506184), isActive);
			BinaryHelper.WriteNamedInt32(writer, StringDecoder.DecodeString3(1540053359), (int) cooling);
			BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecryptString(1890623520), volume);
			BinaryHelper.WriteNamedBool(writer, StringDecoder.DecodeString4(1467998893), isEnabled);
			BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString(540081988), humidity);
			BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString2(1906432559), angle);
			BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecryptString2(687115679), offset);
			BinaryHelper.WriteNamedDouble(writer, StringDecoder.DecodeString6(224054136), depth);
			BinaryHelper.WriteNamedString(writer, StringDecoder.DecodeString5(1434660552), code);
			BinaryHelper.WriteNamedString(writer, StringDecoder.ResolveString(1017064465), tag);
			// When target names a library tool, a marker string is written, then the tool's kind
			// as an Int32, then the tool's own data. This is the shape ReadFrom's tool branch
			// reads back. The end key is always written last, whether or not a tool was written.
			if (ItemCollection2.Instance.FindTool(target) != null) {
				writer.Write(StringDecoder.DecodeString(540081987));
				writer.Write((int) ItemCollection2.Instance.FindTool(target).GetToolKind());
				ItemCollection2.Instance.FindTool(target).Save(writer);
			}
			writer.Write(StringDecoder.DecodeString(540081986));
		}

		/// <summary>Loads the settings from a settings file.</summary>
		public void LoadFromElement(string path, int version) {
			// Each value is read from the chosen section with a default: 0 for the numbers and
			// true for isActive and isEnabled.
			DialogService settings = new DialogService(path);
			settings.UseSection(StringDecoder.DecodeString(540081985));
			this.label = settings.GetString(StringDecoder.Decrypt(957506187));
			this.description = settings.GetString(StringDecoder.DecodeString3(1540053352), StringDecoder.DecryptString2(687115555));
			flow = settings.GetDouble(StringDecoder.DecodeString6(224054135), 0d);
			pressure = settings.GetDouble(StringDecoder.DecodeString2(1906432558), 0d);
			temperature = settings.GetDouble(StringDecoder.DecodeString4(1467998864), 0d);
			mass = settings.GetDouble(StringDecoder.DecodeString3(1540053353), 0d);
			density = settings.GetDouble(StringDecoder.ResolveString(1017064464), 0d);
			speed = settings.GetDouble(StringDecoder.DecodeString6(224054134), 0d);
			isActive = settings.GetBoolean(StringDecoder.DecodeString2(1906432553), true);
			// The stored text is upper-cased and then compared with two constants. Any other text
			// sets cooling to None.
			string coolingText = TextFormatter.ToUpperText(settings.GetString(StringDecoder.DecryptString2(687115678), StringDecoder.DecodeString3(1540053354)), 484, 434);
			if (coolingText == StringDecoder.DecodeString6(224054133)) cooling = CoolingType.Mist;
			else if (coolingText == StringDecoder.DecryptString2(687115665)) cooling = CoolingType.Flood;
			else cooling = CoolingType.None;
			volume = settings.GetDouble(StringDecoder.ResolveString(1017064467), 0d);
			isEnabled = settings.GetBoolean(StringDecoder.DecodeString6(224054132), true);
			humidity = settings.GetDouble(StringDecoder.DecodeString3(1540053355), 0d);
			angle = settings.GetDouble(StringDecoder.ResolveString(1017064466), 0d);
			offset = settings.GetDouble(StringDecoder.DecodeString6(224054131), 0d);
			depth = settings.GetDouble(StringDecoder.DecodeString2(1906432552), 0d);
			// This second read replaces the angle read just above, and its key call is the same
			// one SaveToElement uses when it writes angle.
			angle = settings.GetDouble(StringDecoder.DecodeString4(1467998863), 0d);
			code = settings.GetString(StringDecoder.DecodeString3(1540053348), StringDecoder.DecryptString2(687115555));
			tag = settings.GetString(StringDecoder.DecodeString6(224054130), StringDecoder.DecryptString(1890623625));
			// The cutter is read from the same file. If its label is null or equals the given
			// constant, the method returns and target and index keep their earlier values.
			// Otherwise the cutter is added when no tool has its label, and it becomes the target.
			MillCutter cutter = new MillCutter();
			cutter.LoadFromText(path);
			if (((CamOperation) cutter).GetLabel() == null) return;
			if (((CamOperation) cutter).GetLabel() == StringDecoder.DecodeString5(1434660460)) return;
			if (ItemCollection2.Instance.FindTool(((CamOperation) cutter).GetLabel()) == null) ItemCollection2.Instance.Add(cutter);
			this.target = ((CamOperation) cutter).GetLabel();
			index = cutter.GetOrder();
		}

		/// <summary>Saves the settings to a settings file.</summary>
		public void SaveToElement(string path) {
			// WriteFile runs before the cutter writes into the same path, and the cutter's save
			// comes after the whole section is written.
			DialogService settings = new DialogService(path);
			settings.UseSection(StringDecoder.DecodeString6(224054129));
			settings.SetValue(StringDecoder.Decrypt(957506187), this.label);
			settings.SetValue(StringDecoder.DecodeString3(1540053352), this.description);
			settings.SetValue(StringDecoder.DecryptString(1890623521), flow);
			settings.SetValue(StringDecoder.DecodeString5(1434660553), pressure);
			settings.SetValue(StringDecoder.DecodeString(540081984), temperature);
			settings.SetValue(StringDecoder.Decrypt(957506186), mass);
			settings.SetValue(StringDecoder.DecryptString2(687115664), density);
			settings.SetValue(StringDecoder.DecryptString(1890623582), speed);
			settings.SetValue(StringDecoder.DecodeString5(1434660554), isActive);
			// Cooling is stored as text. None, and any value not listed in the switch, takes the
			// default branch.
			switch (cooling) {
				case CoolingType.Flood: settings.SetValue(StringDecoder.DecodeString4(1467998862), StringDecoder.DecodeString5(1434660555)); break;
				case CoolingType.Mist: settings.SetValue(StringDecoder.ResolveString(1017064469), StringDecoder.DecodeString(540081999)); break;
				default: settings.SetValue(StringDecoder.DecodeString6(224054128), StringDecoder.DecryptString(1890623583)); break;
			}
			settings.SetValue(StringDecoder.DecodeString2(1906432555), volume);
			settings.SetValue(StringDecoder.DecodeString3(1540053349), isEnabled);
			settings.SetValue(StringDecoder.DecodeString6(224054127), humidity);
			settings.SetValue(StringDecoder.DecodeString4(1467998863), angle);
			settings.SetValue(StringDecoder.ResolveString(1017064468), offset);
			settings.SetValue(StringDecoder.DecodeString2(1906432552), depth);
			settings.SetValue(StringDecoder.DecodeString3(1540053348), code);
			settings.SetValue(StringDecoder.DecryptString(1890623580), tag);
			settings.WriteFile();
			// The linked cutter writes its own settings into the same file once these are saved,
			// only when target is set and names a library item (LoadFromText reads them back).
			if (target != null)
				if (target != StringDecoder.DecryptString(1890623625))
					if (ItemCollection2.Instance.FindTool(target) != null)
						ItemCollection2.Instance.FindTool(target).SaveToFile(path);
		}

		/// <summary>Compares these settings with the ones supplied and returns true if they are identical.</summary>
		public bool IsEquivalentTo(ToolSettings other) {
			// The comparison uses == on every field it covers. Offset, depth and index are not
			// among them, so settings that differ only there compare equal. A NaN in the same
			// double field of both objects compares unequal, and a null other throws a
			// NullReferenceException.
			if (other.label != this.label) return false;
			if (other.description != this.description) return false;
			if (other.target != this.target) return false;
			if (other.flow != flow) return false;
			if (other.pressure != pressure) return false;
			if (other.temperature != temperature) return false;
			if (other.mass != mass) return false;
			if (other.density != density) return false;
			if (other.speed != speed) return false;
			if (other.isActive != isActive) return false;
			if (other.cooling != cooling) return false;
			if (other.volume != volume) return false;
			if (other.isEnabled != isEnabled) return false;
			if (other.humidity != humidity) return false;
			if (other.angle != angle) return false;
			if (other.code != code) return false;
			if (other.tag != tag) return false;
			return true;
		}

		/// <summary>
		/// The IFontProvider members forward to the indexed API above, so the grid sees the same 18
		/// fields, names and setter rules.
		/// </summary>
		bool IFontProvider.SetValue(int index, object value) { return this.SetValueAt(index, value); }

		object IFontProvider.GetValue(int index) { return this.GetValueAt(index); }

		string IFontProvider.GetLabel(int index) { return this.GetFieldName(index); }

		int IFontProvider.GetCount() { return this.GetFieldCount(); }

		bool IFontProvider.IsModified() { return this.HasChanges(); }

		/// <summary>No rows are hidden: the tool settings have no index lists.</summary>
		int[] IFontProvider.GetIndexList() { return new int[] { }; }

		/// <summary>
		/// Returns a new empty array on each call.
		/// </summary>
		int[] IFontProvider.FormatHelper() { return new int[] { }; }
	}
}
