/*
 * Holds the settings of one view item, such as pan and tilt angles, zoom, offsets, duration, a
 * cooling mode, labels and the key of a tool in ToolLibrary.Instance. It exposes them as 18
 * indexed fields through GetField, TrySetField and GetFieldName, which Clone, CopyFrom and the
 * IFontProvider members all reuse. The state is persisted three ways: a fixed-order binary layout
 * for version 1000, a name-tagged binary stream read by Read and written by Write, and a sectioned
 * settings file handled by Load and Save. Setting the tool key pulls values from the matching
 * MillTool, and reading or loading can add tools to the shared library.
 */
#pragma warning disable 1591

namespace Geometry
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Security;
	using System.Threading;
	using TORVITRO.Cam;
	using SlimDX;
	using SlimDX.Direct3D9;
	using AvalonDock;
	
	/// <summary>
	/// ビュー詳細
	/// </summary>
	public class CameraState : ItemNode
	{
		private string title, note;
		/// <summary>
		/// Position in ToolLibrary.Instance of the tool whose Offset equals key; set by field 1,
		/// Read and Load.
		/// </summary>
		private int index;
		/// <summary>
		/// Tool name, compared against the Offset of each ToolLibrary entry when field 1 is set and
		/// when Write or Save look the tool up.
		/// </summary>
		private string key;
		private double panAngle, tiltAngle, zoomLevel;
		private double offsetX, offsetY;
		private double duration;
		private bool enabled;
		private CoolingType cooling;
		private double intensity;
		private bool looping;
		private double delay;
		/// <summary>
		/// Only values in [0, 90) are accepted through field 15; Read and Load assign it without
		/// that check.
		/// </summary>
		private double distance;
		private string label, tag;
		/// <summary>
		/// height decides whether id 5 is listed by GetSelectedIds or GetActiveIds.
		/// </summary>
		private double height, depth;
		private EventHandler changed;
		private EventHandler refreshed;
		
		/// <summary>
		/// ビュー名称を取得
		/// </summary>
		public string GetTitle()
		{
			return title;
		}
		
		/// <summary>
		/// ビュー名称を設定
		/// </summary>
		public void SetTitle(string value)
		{
			this.title = value;
		}
		
		public void SetNote(string value)
		{
			note = value;
		}
		
		public int GetIndex()
		{
			return index;
		}
		
		public void SetIndex(int value)
		{
			index = value;
		}
		
		public string GetKey()
		{
			return key;
		}
		
		public double GetPanAngle()
		{
			return panAngle;
		}
		
		public void SetPanAngle(double value)
		{
			panAngle = value;
		}
		
		
		public double GetTiltAngle()
		{
			return tiltAngle;
		}
		
		public void SetTiltAngle(double value)
		{
			tiltAngle = value;
		}
		
		public double GetZoomLevel()
		{
			return zoomLevel;
		}
		
		public void SetZoomLevel(double value)
		{
			zoomLevel = value;
		}
		
		public double GetOffsetX()
		{
			return offsetX;
		}
		
		public void SetOffsetX(double value)
		{
			offsetX = value;
		}
		
		public double GetOffsetY()
		{
			return offsetY;
		}
		
		public void SetOffsetY(double value)
		{
			offsetY = value;
		}
		
		public double GetDuration()
		{
			return duration;
		}
		
		public void SetDuration(double value)
		{
			duration = value;
		}
		
		public bool GetEnabled()
		{
			return enabled;
		}
		
		public void SetEnabled(bool value)
		{
			enabled = value;
		}
		
		public CoolingType GetCooling()
		{
			return cooling;
		}
		
		public void SetCooling(CoolingType value)
		{
			cooling = value;
		}
		
		public double GetIntensity()
		{
			return intensity;
		}
		
		public void SetIntensity(double value)
		{
			intensity = value;
		}
		
		public bool GetLooping()
		{
			return looping;
		}
		
		public void SetLooping(bool value)
		{
			looping = value;
		}
		
		public double GetDelay()
		{
			return delay;
		}
		
		public void SetDelay(double value)
		{
			delay = value;
		}
		
		public string GetLabel()
		{
			return label;
		}
		
		public string GetTag()
		{
			return tag;
		}
		
		public double GetDistance()
		{
			return distance;
		}
		
		public double GetDepth()
		{
			return depth;
		}
		
		public double GetHeight()
		{
			return height;
		}
		
		[SpecialName]
		public void AddChanged(EventHandler handler)
		{
			// Lock-free add: it builds the combined delegate from the value it read, and
			// CompareExchange stores it only if the field still holds that value. Otherwise the
			// loop retries with the newer value, so two concurrent adds cannot drop a handler.
			EventHandler eventHandler = this.changed;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value, eventHandler2);
				if (eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
		
		[SpecialName]
		public void RemoveChanged(EventHandler handler)
		{
			// Same compare-exchange retry loop as AddChanged, but it uses Delegate.Remove.
			EventHandler eventHandler = this.changed;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.changed, value, eventHandler2);
				if (eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
		
		[SpecialName]
		public void AddRefreshed(EventHandler handler)
		{
			// Compare-exchange retry loop for the refreshed handlers, matching AddChanged.
			EventHandler eventHandler = this.refreshed;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.refreshed, value, eventHandler2);
				if (eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
		
		
		[SpecialName]
		public void RemoveRefreshed(EventHandler handler)
		{
			// Compare-exchange retry loop that removes a refreshed handler.
			EventHandler eventHandler = this.refreshed;
			while (true)
			{
				EventHandler eventHandler2 = eventHandler;
				EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
				eventHandler = Interlocked.CompareExchange<EventHandler>(ref this.refreshed, value, eventHandler2);
				if (eventHandler == eventHandler2)
				{
					break;
				}
			}
		}
		
		protected virtual void OnChanged()
		{
			// Invokes handlers with this as sender and EventArgs.Empty, and only when at least one
			// is attached.
			if(changed != null)
				changed(this, EventArgs.Empty);
		}
		
		protected virtual void OnRefreshed()
		{
			if(refreshed != null)
				refreshed(this, EventArgs.Empty);
		}
		
		public void Refresh()
		{
			// Public way for outside code to raise the refreshed event.
			this.OnRefreshed();
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CameraState()
		{
			title = StringDecoder.Decode(1825513560);
			note = StringDecoder.DecodeString3(1419167300);
			key = StringDecoder.DecodeString4(877434034);
			distance=delay=depth=height=0;
			label = StringDecoder.ResolveString3(1195819591);
			tag = StringDecoder.DecodeString(1266591437);
		}
		
		/// <summary>
		/// 複製。
		/// </summary>
		public CameraState Clone()
		{
			// The title is copied directly because it is not one of the 18 indexed fields.
			// Everything else passes through the setter, so it gets the setter's conversions.
			CameraState copy=new CameraState();
			
			copy.title=this.title;
			
			// Order matters. Field 1 runs first and may copy the matching MillTool's values into
			// pan, zoom, offsetX, duration and enabled; fields 2, 3, 6, 10 and 11 then overwrite
			// them with this object's values. If the library is empty, GetField(1) returns null
			// and the copy keeps its default key.
			for(int i=0;i<GetFieldCount();i++)
				copy.TrySetField(i,GetField(i));
			
			return copy;
		}
		
		/// <summary>
		/// 指定したビューの値をコピー。
		/// </summary>
		/// <param name="other"></param>
		public void CopyFrom(CameraState other)
		{
			// Copies fields 0–17 by index in the same order as Clone, so title is not copied. A
			// null other throws when GetField is called on it.
			for(int i=0;i<GetFieldCount();i++)
				TrySetField(i,other.GetField(i));
		}
		
		/// <summary>
		/// 出力するプロパティを取得。
		/// </summary>
		/// <returns></returns>
		public virtual int[] GetSelectedIds()
		{
			// Returns {5} when height is exactly 0, otherwise an empty array. Together with
			// GetActiveIds, id 5 (depth) lands in exactly one list for any height of 0 or more.
			List<int> ids=new List<int>();
			
			if(height==0)
				ids.Add(5);
			
			return ids.ToArray();
		}
		
		/// <summary>
		/// 出力するプロパティを取得。
		/// </summary>
		/// <returns></returns>
		public virtual int[] GetActiveIds()
		{
			// Returns {5} only when height is greater than 0, for example 2.5 gives {5} and 0
			// gives an empty array.
			List<int> ids=new List<int>();
			
			if(height>0)
				ids.Add(5);
			
			return ids.ToArray();
		}
		
		/// <summary>
		/// プロパティを設定。
		/// </summary>
		/// <param name="id"></param>
		public bool TrySetField(int id,object value)
		{
			// Ids outside 0–17 fall through the switch and change nothing.
			switch(id)
			{
				case 0:
					note=(string)value;
					break;
				case 1:
					if(value==null)
						break;
					
					// The value is expected to be an array in the layout GetField(1) returns,
					// where element 0 is the chosen tool name.
					key=(string)((Array)value).GetValue(0);
					
					// The first tool whose Offset equals key wins. If none matches, index keeps
					// its previous value.
					for(int i=0;i<ToolLibrary.Instance.Count;i++)
					{
						if(ToolLibrary.Instance[i].Offset==key)
						{
							index=i;
							break;
						}
					}
					
					// Bounds check so that a stale index from earlier state cannot read outside
					// the library.
					if(index>=0)
					{
						if(index<ToolLibrary.Instance.Count)
						{
							// Only MillTool entries feed their overlap, width, diameter, clearance
							// and thickness into this state; other tool kinds leave those fields
							// unchanged.
							if(ToolLibrary.Instance[index] is MillTool)
							{
								MillTool tool=(MillTool)ToolLibrary.Instance[index];
								panAngle=((CamOperation)tool).Overlap;
								zoomLevel=tool.Width;
								this.offsetX=((CamOperation)tool).Diameter;
								duration=((CamOperation)tool).Clearance;
								enabled=((CamOperation)tool).Thickness;
							}
						}
					}
					break;
				case 2:
					// Math.Abs stores the magnitude, so -3.5 is stored as 3.5. The same holds for
					// cases 3, 4, 5, 6, 10 and 13.
					panAngle=Math.Abs(ValueConverter2.ToDouble(value,0.0));
					break;
				case 3:
					zoomLevel=Math.Abs(ValueConverter2.ToDouble(value,0.0));
					break;
				case 4:
					// Passes the current height rather than 0.0 as the second argument; case 5
					// does the same with depth.
					height=Math.Abs(ValueConverter2.ToDouble(value,height));
					break;
				case 5:
					depth=Math.Abs(ValueConverter2.ToDouble(value,depth));
					break;
				case 6:
					this.offsetX=Math.Abs(ValueConverter2.ToDouble(value,0.0));
					break;
				case 7:
					// Cases 7, 8 and 9 keep the sign of the value, unlike the angle and size cases
					// around them.
					tiltAngle=ValueConverter2.ToDouble(value,0.0);
					break;
				case 8:
					this.offsetY=ValueConverter2.ToDouble(value,0.0);
					break;
				case 9:
					this.delay=ValueConverter2.ToDouble(value,0.0);
					break;
				case 10:
					duration=Math.Abs(ValueConverter2.ToDouble(value,0.0));
					break;
				case 11:
					enabled=ValueConverter2.ToBoolean(value,false);
					break;
				case 12:
				{
					// Element 0 is compared with the localized text for each of the three cooling
					// modes; text that matches none leaves cooling unchanged.
					string text=(string)((Array)value).GetValue(0);
					
					if(text==Localizer.ResourceLookup.GetString(StringDecoder.DecodeString(1266591331)+TORVITRO.Motion.MotionScript.TransformText(CoolingType.None.ToString(),3,50)))
						cooling=CoolingType.None;
					if(text==Localizer.ResourceLookup.GetString(StringDecoder.DecodeString4(877433897)+TORVITRO.Motion.MotionScript.TransformText(CoolingType.Mist.ToString(),560,513)))
						cooling=CoolingType.Mist;
					if(text==Localizer.ResourceLookup.GetString(StringDecoder.Decode(1825513702)+TORVITRO.Motion.MotionScript.TransformText(CoolingType.Flood.ToString(),633,584)))
						cooling=CoolingType.Flood;
				}
					break;
				case 13:
					this.intensity=Math.Abs(ValueConverter2.ToDouble(value,0.0));
					break;
				case 14:
					looping=ValueConverter2.ToBoolean(value,false);
					break;
				case 15:
					// Accepts only 0 ≤ v < 90. For example, 45 is stored, while 90 or -1 are
					// ignored and distance keeps its old value.
					if(ValueConverter2.ToDouble(value,0.0)>=0)
					{
						if(ValueConverter2.ToDouble(value,0.0)<90)
						{
							this.distance=ValueConverter2.ToDouble(value,0.0);
						}
					}
					break;
				case 16:
					// Cases 16 and 17 take element 0 of the array built by GetField, which holds
					// the current or chosen entry.
					label=(string)((Array)value).GetValue(0);
					break;
				case 17:
					tag=(string)((Array)value).GetValue(0);
					break;
			}
			
			// Returns false for every id, whether or not the value was stored.
			return false;
		}
		
		/// <summary>
		/// プロパティを取得。
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public object GetField(int id)
		{
			switch(id)
			{
				case 0:
					return note;
				
				case 1:
					// Builds [current key, name of tool 0, name of tool 1, …]; with 3 tools the
					// array has length 4. An empty library gives null, which TrySetField(1) skips.
					if(ToolLibrary.Instance.Count>0)
					{
						string[] names=new string[ToolLibrary.Instance.Count+1];
						names[0]=this.key;
						
						for(int i=0;i<ToolLibrary.Instance.Count;i++)
							names[i+1]=ToolLibrary.Instance[i].Offset;
						
						return names;
					}
					else
					{
						return null;
					}
				
				case 2:
					return panAngle;
				case 3:
					return zoomLevel;
				case 4:
					return this.height;
				case 5:
					return this.depth;
				case 6:
					return this.offsetX;
				case 7:
					return tiltAngle;
				case 8:
					return this.offsetY;
				case 9:
					return this.delay;
				case 10:
					return duration;
				case 11:
					return enabled;
				
				case 12:
					{
						// Element 0 is the localized name of the current mode, followed by the
						// three selectable modes in None, Mist, Flood order.
						string[] options=new string[4];

						options[0] = Localizer.ResourceLookup.GetString(StringDecoder.ResolveString(1296866884)+TORVITRO.Motion.MotionScript.TransformText(cooling.ToString(),707,754));
						options[1] = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167469)+TORVITRO.Motion.MotionScript.TransformText(CoolingType.None.ToString(),743,726));
						options[2] = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167469)+TORVITRO.Motion.MotionScript.TransformText(CoolingType.Mist.ToString(),145,160));
						options[3] = Localizer.ResourceLookup.GetString(StringDecoder.DecodeString3(1419167469)+TORVITRO.Motion.MotionScript.TransformText(CoolingType.Flood.ToString(),785,800));
						
						return options;
					}
				
				case 13:
					return this.intensity;
				
				case 14:
					return looping;
				
				case 15:
					return this.distance;
				
				case 16:{
					// Length is the ItemList count plus 2. Slot 0 holds the current label, slot 1
					// a fixed decoded entry, and slots 2 onward the item keys; with 3 items the
					// array has length 5.
					string[] names=new string[ItemList.Instance.Count+2];
					for(int i=0;i<names.Length-2;i++)
						names[i+2]=ItemList.Instance[i].GetKey();
					
					names[0]=label;
					names[1]=StringDecoder.DecodeString4(877434034);
					
					return names;
				}
				case 17:{
					// Same layout as case 16, but slot 0 holds tag and slot 1 holds a different
					// decoded entry.
					string[] names=new string[ItemList.Instance.Count+2];
					for(int i=0;i<names.Length-2;i++)
						names[i+2]=ItemList.Instance[i].GetKey();
					
					names[0]=tag;
					names[1]=StringDecoder.DecodeString2(673209530);
					
					return names;
				}
				default:
					break;
			}
			
			// Ids outside 0–17 return null.
			return null;
		}
		
		// プロパティの名称を取得。
		public string GetFieldName(int id)
		{
			switch(id)
			{
				case 0:
					// Each case returns the display name for the field with the same id in
					// GetField and TrySetField.
					return StringDecoder.DecryptString(65597313);
				case 1:
					return StringDecoder.DecodeString(1266591330);
				case 2:
					return StringDecoder.ResolveString2(2082973851);
				case 3:
					return StringDecoder.Decode(1825513701);
				case 4:
					return StringDecoder.ResolveString(1296866891);
				case 5:
					return StringDecoder.DecryptString(65597326);
				case 6:
					return StringDecoder.DecodeString(1266591329);
				case 7:
					return StringDecoder.ResolveString2(2082973850);
				case 8:
					return StringDecoder.Decode(1825513700);
				case 9:
					return StringDecoder.ResolveString(1296866890);
				case 10:
					return StringDecoder.DecryptString(65597327);
				case 11:
					return StringDecoder.DecodeString(1266591328);
				case 12:
					return StringDecoder.ResolveString2(2082973849);
				case 13:
					return StringDecoder.Decode(1825513699);
				case 14:
					return StringDecoder.ResolveString(1296866889);
				case 15:
					return StringDecoder.DecryptString(65597324);
				case 16:
					return StringDecoder.DecodeString(1266591343);
				case 17:
					return StringDecoder.ResolveString2(2082973848);
				default:
					return StringDecoder.Decode(1825513560);
			}
		}
		
		public int GetFieldCount()
		{
			// Must equal the number of ids handled by GetField, TrySetField and GetFieldName
			// (0–17), because Clone and CopyFrom loop up to this count.
			return 18;
		}
		
		public bool IsLocked()
		{
			// Returns false regardless of state; IFontProvider.IsModified reports this value.
			return false;
		}
		
		public System.Windows.Media.FontFamily GetFontFamily(int id)
		{
			return null;
		}

		public void Read(BinaryReader reader,int version)
		{
			// Version 1000 is a fixed-order layout without key, delay, distance, height, depth,
			// label, tag or tool data; those fields keep their current values.
			if (version == 1000)
			{
				this.title=reader.ReadString();
				this.note=reader.ReadString();
				index = reader.ReadInt32();
				panAngle = reader.ReadDouble();
				tiltAngle = reader.ReadDouble();
				zoomLevel = reader.ReadDouble();
				offsetX = reader.ReadDouble();
				offsetY = reader.ReadDouble();
				duration = reader.ReadDouble();
				enabled = reader.ReadBoolean();
				cooling=(CoolingType)reader.ReadInt32();
				intensity = reader.ReadDouble();
				looping = reader.ReadBoolean();
				return;
			}
			
			// Tagged layout: each name string is followed by a value whose type depends on that
			// name, and the loop ends at the closing name. A name not listed here consumes no
			// value, so the next string is read as a name.
			string name=reader.ReadString();
			
			while(name!=StringDecoder.Decode(1825513727))
			{
				if(name==StringDecoder.DecryptString(65597325))
					title=reader.ReadString();
				else if(name==StringDecoder.ResolveString2(2082973855))
					note=reader.ReadString();
				else if(name==StringDecoder.ResolveString(1296866888))
					index=reader.ReadInt32();
				else if(name==StringDecoder.DecodeString(1266591342))
					key=reader.ReadString();
				else if(name==StringDecoder.Decode(1825513698))
					panAngle=reader.ReadDouble();
				else if(name==StringDecoder.DecryptString(65597322))
					tiltAngle=reader.ReadDouble();
				else if(name==StringDecoder.ResolveString2(2082973854))
					zoomLevel=reader.ReadDouble();
				else if(name==StringDecoder.ResolveString(1296866895))
					offsetX=reader.ReadDouble();
				else if(name==StringDecoder.DecodeString(1266591341))
					offsetY=reader.ReadDouble();
				else if(name==StringDecoder.Decode(1825513697))
					duration=reader.ReadDouble();
				else if(name==StringDecoder.DecodeString2(673209367))
					enabled=reader.ReadBoolean();
				else if(name==StringDecoder.ResolveString(1296866894))
					cooling=(CoolingType)reader.ReadInt32();
				else if(name==StringDecoder.DecodeString4(877433896))
					intensity=reader.ReadDouble();
				else if(name==StringDecoder.DecryptString(65597323))
					looping=reader.ReadBoolean();
				else if(name==StringDecoder.DecodeString5(1122166724))
					delay=reader.ReadDouble();
				else if(name==StringDecoder.DecodeString(1266591325))
					label=reader.ReadString();
				else if(name==StringDecoder.DecodeString3(1419167468))
					tag=reader.ReadString();
				else if(name==StringDecoder.ResolveString2(2082973853))
					distance=reader.ReadDouble();
				else if(name==StringDecoder.ResolveString3(1195819556))
					height=reader.ReadDouble();
				else if(name==StringDecoder.Decode(1825513696))
					depth=reader.ReadDouble();
				else if(name==StringDecoder.DecodeString2(673209366))
				{
					CoolingType unused = default(CoolingType);
					// Tool entry: an int tool type comes first. Only the default type value is
					// followed by MillTool data, which is loaded and added to the library when no
					// tool of that name exists yet.
					TORVITRO.Cam.ToolType toolType = (TORVITRO.Cam.ToolType)reader.ReadInt32();
					
					if(toolType==default(TORVITRO.Cam.ToolType))
					{
						MillTool tool=new MillTool();
						tool.Load(reader);
						
						if(ToolLibrary.Instance.FindByName(tool.Offset)==null)
							ToolLibrary.Instance.Add(tool);
					}
				}
				
				name=reader.ReadString();
			}
		}
		
		public void Write(BinaryWriter writer)
		{
			// Writes every field as a named entry for the tagged branch of Read. The version-1000
			// layout is not produced here.
			PointSerializer.WriteString(writer,StringDecoder.ResolveString(1296867058),this.title);
			PointSerializer.WriteString(writer,StringDecoder.DecodeString2(673209361),this.note);
			PointSerializer.WriteInt(writer,StringDecoder.Decode(1825513726),index);
			
			PointSerializer.WriteString(writer,StringDecoder.ResolveString3(1195819756),this.key);
			PointSerializer.WriteDouble(writer,StringDecoder.ResolveString2(2082973852),panAngle);
			PointSerializer.WriteDouble(writer,StringDecoder.DecodeString3(1419167471),tiltAngle);
			
			PointSerializer.WriteDouble(writer,StringDecoder.DecodeString(1266591340),zoomLevel);
			PointSerializer.WriteDouble(writer,StringDecoder.DecodeString5(1122166725),offsetX);
			PointSerializer.WriteDouble(writer,StringDecoder.DecryptString(65597320),offsetY);
			
			PointSerializer.WriteDouble(writer,StringDecoder.DecodeString4(877433903),duration);
			PointSerializer.WriteBool(writer,StringDecoder.ResolveString(1296866893),enabled);
			PointSerializer.WriteInt(writer,StringDecoder.DecodeString2(673209360),(int)cooling);
			
			PointSerializer.WriteDouble(writer,StringDecoder.Decode(1825513725),intensity);
			PointSerializer.WriteBool(writer,StringDecoder.ResolveString3(1195819735),looping);
			PointSerializer.WriteDouble(writer,StringDecoder.ResolveString2(2082973843),delay);

			PointSerializer.WriteDouble(writer,StringDecoder.DecodeString3(1419167470),distance);
			PointSerializer.WriteDouble(writer,StringDecoder.DecodeString(1266591339),height);
			PointSerializer.WriteDouble(writer,StringDecoder.DecodeString5(1122166726),depth);
			
			PointSerializer.WriteString(writer,StringDecoder.DecryptString(65597321),label);
			PointSerializer.WriteString(writer,StringDecoder.DecodeString4(877433902),tag);
			
			// The tool block is written only when key names a tool in the library. It consists of
			// a name, an int taken from the tool's Tolerance, and then the tool's own data, which
			// matches Read's int-then-MillTool.Load branch.
			if(ToolLibrary.Instance.FindByName(key)!=null)
			{
				writer.Write(StringDecoder.ResolveString2(2082973842));
				writer.Write((int)ToolLibrary.Instance.FindByName(key).Tolerance);
				ToolLibrary.Instance.FindByName(key).Save(writer);
			}

			// Closing name after all entries; Read's loop stops when it reaches its end name.
			writer.Write(StringDecoder.ResolveString2(2082973841));
		}
		
		public void Load(string path,int version)
		{
			// Reads one section of the settings file at path, and the second argument of each
			// getter is passed as its default.
			ControlFocusHelper settings=new ControlFocusHelper(path);
			
			settings.SetSection(StringDecoder.ResolveString2(2082973840));
			
			this.title=settings.GetString(StringDecoder.ResolveString(1296866892));
			this.note=settings.GetString(StringDecoder.DecodeString2(673209363),StringDecoder.DecodeString(1266591437));
			
			panAngle = settings.GetDouble(StringDecoder.DecodeString5(1122166727), 0.0);
			tiltAngle = settings.GetDouble(StringDecoder.DecodeString3(1419167465), 0.0);
			zoomLevel = settings.GetDouble(StringDecoder.ResolveString3(1195819759), 0.0);
			
			offsetX = settings.GetDouble(StringDecoder.DecodeString2(673209362), 0.0);
			offsetY = settings.GetDouble(StringDecoder.DecodeString4(877433901), 0.0);
			
			duration = settings.GetDouble(StringDecoder.DecodeString5(1122166720), 0.0);
			
			enabled = settings.GetBool(StringDecoder.DecodeString3(1419167464), true);
			
			string coolingText=settings.GetString(StringDecoder.DecodeString(1266591338),StringDecoder.DecodeString2(673209357));
			// The stored text is transformed and then compared against two names; anything else,
			// including a missing entry, becomes None.
			string coolingName=TORVITRO.Motion.MotionScript.TransformText(coolingText,240,193);
			
			if(coolingName==StringDecoder.DecodeString5(1122166721))
				cooling=CoolingType.Mist;
			else if(coolingName==StringDecoder.DecodeString(1266591337))
				cooling=CoolingType.Flood;
			else
				cooling=CoolingType.None;
			
			intensity = settings.GetDouble(StringDecoder.DecodeString4(877433900), 0.0);
			looping = settings.GetBool(StringDecoder.DecodeString5(1122166722), true);
			delay = settings.GetDouble(StringDecoder.DecodeString2(673209356), 0.0);
			
			distance = settings.GetDouble(StringDecoder.DecodeString4(877433891), 0.0);
			height = settings.GetDouble(StringDecoder.DecodeString5(1122166723), 0.0);
			depth = settings.GetDouble(StringDecoder.DecodeString3(1419167467), 0.0);
			
			// Reads distance again using the same key Save writes distance under, and this value
			// replaces the one read three lines above.
			distance = settings.GetDouble(StringDecoder.ResolveString3(1195819758), 0.0);

			label = settings.GetString(StringDecoder.DecodeString2(673209359),StringDecoder.DecodeString(1266591437));
			tag = settings.GetString(StringDecoder.DecodeString5(1122166732),StringDecoder.Decode(1825513560));

			// The tool is read from the same file. key and index change only when its Offset is
			// non-null and differs from the decoded constant, and index then takes the tool's
			// Width.
			MillTool tool=new MillTool();
			
			tool.LoadFromText(path);
			
			if(tool.Offset!=null)
			{
				if(tool.Offset!=StringDecoder.DecryptString(65597238))
				{
					// A tool already in the library under that name is kept, and the loaded one is
					// not added.
					if(ToolLibrary.Instance.FindByName(tool.Offset)==null)
						ToolLibrary.Instance.Add(tool);
					
					key = tool.Offset;
					index = ((CamOperation)tool).Width;
				}
			}
		}
		
		public void Save(string path)
		{
			// Writes the same values Load reads into one section of the file at path.
			ControlFocusHelper settings=new ControlFocusHelper(path);
			
			settings.SetSection(StringDecoder.DecodeString5(1122166733));

			settings.SetValue(StringDecoder.ResolveString(1296866892), this.title);
			settings.SetValue(StringDecoder.DecodeString2(673209363), this.note);

			settings.SetValue(StringDecoder.Decode(1825513724), panAngle);
			settings.SetValue(StringDecoder.DecryptString(65597334), tiltAngle);
			settings.SetValue(StringDecoder.ResolveString2(2082973847), zoomLevel);

			settings.SetValue(StringDecoder.ResolveString(1296866899), offsetX);
			settings.SetValue(StringDecoder.DecodeString(1266591336), offsetY);

			settings.SetValue(StringDecoder.Decode(1825513723), duration);
			settings.SetValue(StringDecoder.DecryptString(65597335), enabled);
			
			// Cooling is stored as one of three fixed strings; any value other than Mist or Flood
			// is written as the third one.
			switch(cooling)
			{
				case CoolingType.Mist:
					settings.SetValue(StringDecoder.DecodeString4(877433890), StringDecoder.ResolveString2(2082973846));
					break;
				case CoolingType.Flood:
					settings.SetValue(StringDecoder.ResolveString3(1195819761), StringDecoder.DecryptString(65597332));
					break;
				default:
					settings.SetValue(StringDecoder.DecodeString5(1122166734), StringDecoder.Decode(1825513722));
					break;
			}
			
			settings.SetValue(StringDecoder.DecodeString3(1419167466), intensity);
			settings.SetValue(StringDecoder.DecodeString2(673209358), looping);
			settings.SetValue(StringDecoder.DecodeString5(1122166735), delay);
			settings.SetValue(StringDecoder.ResolveString3(1195819758), distance);
			settings.SetValue(StringDecoder.DecodeString4(877433889), height);
			settings.SetValue(StringDecoder.DecodeString3(1419167467), depth);

			settings.SetValue(StringDecoder.DecodeString2(673209359), label);
			settings.SetValue(StringDecoder.Decode(1825513721), tag);

			// Tool data is written only when key is non-null, differs from the decoded default,
			// and names a tool found in the library.
			if(key!=null)
			{
				if(key!=StringDecoder.Decode(1825513560))
				{
					if(ToolLibrary.Instance.FindByName(key)!=null)
					{
						ToolLibrary.Instance.FindByName(key).WriteTo(settings);
					}
				}
			}
			
			// Called after all SetValue calls so the written section holds every value set above.
			settings.Flush();
		}
		
		/// <summary>
		/// 指定したパラメータが、互いに()と一致するか。
		/// </summary>
		public bool IsSameAs(CameraState other)
		{
			// Returns at the first difference. title through tag are compared, but index, height
			// and depth are not. Doubles are compared exactly, so 0.30000000000000004 and 0.3
			// count as different. A null other throws.
			if(other.title!=this.title)
				return false;
			if(other.note!=this.note)
				return false;
			
			if(other.key!=this.key)
				return false;
			
			if(other.panAngle!=panAngle)
				return false;
			if(other.tiltAngle!=tiltAngle)
				return false;
			if(other.zoomLevel!=zoomLevel)
				return false;
			
			if(other.offsetX!=this.offsetX)
				return false;
			if(other.offsetY!=this.offsetY)
				return false;
			
			if(other.duration!=duration)
				return false;
			if(other.enabled!=enabled)
				return false;
			
			if(other.cooling!=cooling)
				return false;
			
			if(other.intensity!=this.intensity)
				return false;
			
			if(other.looping!=looping)
				return false;
			
			if(other.delay!=this.delay)
				return false;
			
			if(other.distance!=this.distance)
				return false;

			if(other.label!=label)
				return false;

			if(other.tag!=tag)
				return false;

			return true;
		}

		[SecuritySafeCritical]
		static CameraState()
		{
			// Runs Bootstrap.Initialize once, before the first instance is created or a static
			// member is used.
			Bootstrap.Initialize();
		}

		internal static SlimDX.Result ApplyLight(Device device, int index, Light light, int key1, int key2)
		{
			// Passes the index and light to the device and returns the SlimDX result of SetLight.
			return device.SetLight(index, light);
		}
		internal static void ApplyTheme(string theme, int key1, int key2)
		{
			// Forwards the theme name to ThemeFactory.ChangeTheme.
			ThemeFactory.ChangeTheme(theme);
		}
		

		// The property-source slots, filled by the state's own field members.

		bool IFontProvider.SetValue(int index, object value) { return this.TrySetField(index, value); }

		/// <summary>
		/// The IFontProvider members forward to the indexed field methods, so any change to the
		/// field table shows through this interface too.
		/// </summary>
		object IFontProvider.GetValue(int index) { return this.GetField(index); }

		string IFontProvider.GetLabel(int index) { return this.GetFieldName(index); }

		int IFontProvider.GetCount() { return this.GetFieldCount(); }

		bool IFontProvider.IsModified() { return this.IsLocked(); }

		/// <summary>
		/// GetIndexList reports the ids listed when height is 0, and FormatHelper reports those
		/// listed when height is positive.
		/// </summary>
		int[] IFontProvider.GetIndexList() { return this.GetSelectedIds(); }

		int[] IFontProvider.FormatHelper() { return this.GetActiveIds(); }
	}
}
