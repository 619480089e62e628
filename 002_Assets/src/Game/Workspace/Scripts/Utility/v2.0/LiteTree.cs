using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

/// Represents every value type we use within the game.
public class Value
{
	/// <summary>
	/// Custom means the value lives in otherTypes, which ToString does not serialize.
	/// </summary>
	public enum EType
	{
		String,
		Bool,
		Int,
		Float,
		DateTime,
		Color,
		Vector2,
		Vector3,
		TreeItem,
		Custom
	}
	
	private EType type = EType.String;
	/// <summary>
	/// Set from a ":TypeName" suffix in the String setter. System.Object lets the first typed
	/// getter convert the value and fix its type.
	/// </summary>
	private Type requestedType = typeof(System.Object);
	
	private string _string = String.Empty;
	/// <summary>
	/// True when _string lags behind the typed field; ToString then rebuilds it.
	/// </summary>
	private bool dirtyString = false;
	
	private TreeItem _owner;
	/// <summary>
	/// Setters only ever raise this flag. copyFieldsFrom is the one place that sets it directly.
	/// </summary>
	internal bool isDirty= false;
	
	private bool _bool = false;
	private int _int = 0;
	private float _float = 0.0f;
	private DateTime _datetime = new DateTime();
	/// <summary>
	/// Color, Vector2 and Vector3 all share this field. Vector setters store 0 in the unused
	/// components.
	/// </summary>
	private Vector4 _vector4 = new Vector4();
	
	private TreeItem	_treeItem;
	
	private System.Collections.Generic.KeyedByTypeCollection<object> otherTypes;
	
	private List<MethodInfo> _methodInfo = new List<MethodInfo>();
	
	public Value()
	{}
	
	public Type SpecifiedType
	{
		get{return requestedType;}
	}
	
	public TreeItem Owner
	{
		set{_owner = value;}
	}
	
	/// <summary>
	/// Copies the fields from valueToCopyFrom to this value
	/// </summary>
	/// <param name="valueToCopyFrom">
	/// The <see cref="Value"/> to copy from
	/// </param>
	public void copyFieldsFrom(Value valueToCopyFrom)
	{
		copyFieldsFrom(valueToCopyFrom, false);
	}
	
	
	/// <summary>
	/// Copies the fields from valueToCopyFrom to this value, and marked this item as dirty
	/// </summary>
	/// <param name="valueToCopyFrom">
	/// The <see cref="Value"/> to copy from
	/// </param>
	public void copyFieldsFrom(Value valueToCopyFrom, bool isDirty)
	{
		type = valueToCopyFrom.type;
		_string = valueToCopyFrom._string;
		dirtyString = valueToCopyFrom.dirtyString;
		// Only the field for the source's type is copied; this value's other fields keep their old
		// contents.
		switch(type)
		{
			case EType.String : _string = valueToCopyFrom._string;break;
			case EType.Bool : _bool = valueToCopyFrom._bool;break;
			case EType.Int : _int = valueToCopyFrom._int;break;
			case EType.Float : _float = valueToCopyFrom._float;break;
			case EType.DateTime : _datetime = valueToCopyFrom._datetime;break;
			case EType.TreeItem : _treeItem = valueToCopyFrom._treeItem;break;
			case EType.Color: _vector4 = valueToCopyFrom._vector4;break;
			case EType.Vector2: _vector4 = valueToCopyFrom._vector4;break;
			case EType.Vector3: _vector4 = valueToCopyFrom._vector4;break;
		}
		
		// copy other types - keyed by type
		if (valueToCopyFrom.otherTypes != null && valueToCopyFrom.otherTypes.Count > 0)
		{
			if (this.otherTypes == null)
				this.otherTypes = new System.Collections.Generic.KeyedByTypeCollection<object>();
			this.otherTypes.Clear();
			for (int i = 0; i < valueToCopyFrom.otherTypes.Count; i++)
				this.otherTypes.Add(valueToCopyFrom.otherTypes[i]);
		}
		
		requestedType = valueToCopyFrom.requestedType;
		this.isDirty = isDirty;
	}
	
	
	/// <summary>
	/// Forces the value into a type.
	/// </summary>
	public void ForceIntoType(EType type)
	{
		// Reading then writing the same property converts the current value and switches the type.
		// For example, a String "42" forced to Int becomes Int 42 with dirtyString set. Custom has
		// no case and stays as it is.
		switch(type)
		{
			case EType.String		: { String 		= String;break; }
			case EType.Bool			: { Bool 		= Bool;break; }
			case EType.Int			: { Int 		= Int;break; }
			case EType.Float		: { Float 		= Float;break; }
			case EType.DateTime		: { DateTime	= DateTime;break; }
			case EType.Color		: { Colour		= Colour;break; }
			case EType.Vector2		: { Vector2		= Vector2;break; }
			case EType.Vector3		: { Vector3		= Vector3;break; }
			case EType.TreeItem		: { TreeItem	= TreeItem;break; }
		}
	}
	
	/// <summary>
	/// to convert back to string, useful for saving to XML.
	/// </summary>
	override public string ToString()
	{
		// Types are written as follows: Color as 0–255 channels, so (1,0,0,1) gives "255,0,0,255";
		// DateTime as the ToBinary long; TreeItem as its path. Numbers use the current culture,
		// matching the TryParse calls in the getters.
		if (dirtyString)
		{
			switch(type)
			{
				case EType.TreeItem:	_string = _treeItem == null ? string.Empty : _treeItem.getPath();break;
				case EType.Bool:		_string = System.Convert.ToString(_bool);break;
				case EType.Int:			_string = System.Convert.ToString(_int);break;
				case EType.Float:		_string = System.Convert.ToString(_float);break;
				case EType.DateTime:	_string = _datetime.ToBinary().ToString();break;
				case EType.String:		break;	// already there - no need
				case EType.Color:		
					System.Text.StringBuilder sbc = new System.Text.StringBuilder();
					sbc.Append(Mathf.RoundToInt(_vector4.x * 255.0f));sbc.Append(",");
					sbc.Append(Mathf.RoundToInt(_vector4.y * 255.0f));sbc.Append(",");
					sbc.Append(Mathf.RoundToInt(_vector4.z * 255.0f));sbc.Append(",");
					sbc.Append(Mathf.RoundToInt(_vector4.w * 255.0f));
					_string = sbc.ToString();
					break;
				case EType.Vector3:
					System.Text.StringBuilder sb3 = new System.Text.StringBuilder();
					sb3.Append(_vector4.x);sb3.Append(",");
					sb3.Append(_vector4.y);sb3.Append(",");
					sb3.Append(_vector4.z);
					_string = sb3.ToString();
					break;
				case EType.Vector2:
					System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
					sb2.Append(_vector4.x);sb2.Append(",");
					sb2.Append(_vector4.y);
					_string = sb2.ToString();
					break;
			}
			
			dirtyString = false;
		}
		
		return _string;
	}
	
	/// <summary>
	/// Gets or sets the string.
	/// </summary>
	public string String
	{
		get
		{
			return ToString();
		}
		set
		{
			// This compares against the whole input, including any ":TypeName" suffix, before
			// _string is cleared.
			isDirty = isDirty || _string == null || _string != value;
			_string = null;
			requestedType = typeof(System.Object);

			if (value != null)
			{
				int lastPosColon = value.IndexOf(':');
				if (lastPosColon == -1)
				{
					_string = value;
				}
				else
				{
					// The first ':' keeps the text whole when '/' or '\' follows it, as in
					// "C:\data". Otherwise the text is split at the last ':', so "7:System.Int32"
					// stores "7" with type Int32.
					if (value.IndexOf('/') == lastPosColon + 1 ||
						 value.IndexOf('\\') == lastPosColon + 1)
						{
							_string = value;
						}	
				}
					
				if (_string == null)
				{
					lastPosColon = value.LastIndexOf(':');
					string type = value.Substring(lastPosColon+1);
					_string = value.Substring(0,lastPosColon);
					
					try
					{
						// For a name it cannot find, Type.GetType returns null instead of
						// throwing. requestedType then matches no getter check, so getters convert
						// without switching the type.
						requestedType = Type.GetType(type);
					}
					catch (Exception e)
					{
						if (Debug.isDebugBuild)
							Debug.LogError(e.Message + " : unknown type " + type + " for " + _string);
						requestedType = typeof(System.Object);
					}
				}
			}
			// Setting a string always makes the string authoritative, whatever the type was
			// before.
			type = EType.String;
			dirtyString = false;
		}
	}
		
	/// <summary>
	/// Gets or sets the bool. Setter will cause type change to EType.Bool.
	/// </summary>
	public bool Bool
	{
		get
		{
			switch(type)
			{
				case EType.Bool: 		return _bool;
				case EType.Int: 		return _int != 0;
				case EType.Float: 		return (_float <= -float.Epsilon || _float >= float.Epsilon);
				case EType.TreeItem: 	return _treeItem != null;
				case EType.Color: 	{
					float sqrMagnitude = _vector4.sqrMagnitude;
					return (sqrMagnitude <= -float.Epsilon || sqrMagnitude >= float.Epsilon);
				}
				case EType.Vector2: {
					float sqrMagnitude = _vector4.sqrMagnitude;
					return (sqrMagnitude <= -float.Epsilon || sqrMagnitude >= float.Epsilon);
				}
				case EType.Vector3: {
					float sqrMagnitude = _vector4.sqrMagnitude;
					return (sqrMagnitude <= -float.Epsilon || sqrMagnitude >= float.Epsilon);
				}
				case EType.DateTime: 	return _datetime == DateTime.Now;
				case EType.String: 		
				{
					// bool.TryParse accepts "true"/"false" in any case; anything else reads as
					// false. Like the other String cases, a permitted read converts the value in
					// place, so getters can change the type.
					bool b = bool.TryParse(ToString(), out _bool);
					b = b && _bool;		// convert to false if Parse is sucessfull and bool value is false 
					
					if (requestedType == typeof(bool) || requestedType == typeof(System.Object))
					{
						requestedType = typeof(bool);
						_bool = b;
						type = EType.Bool;
					}
					
					return b;
				}
				default: 				return false;
			}
		}
		set
		{ 
			isDirty = isDirty || _bool != value;
			_bool = value; 
			type = EType.Bool;
			dirtyString = true;
		}
	}
	
	/// <summary>
	/// Gets or sets, the int value.
	/// </summary>
	public int Int
	{
		get
		{
			switch(type)
			{
				case EType.Bool: 		return _bool? 1 : 0;
				case EType.Int: 		return _int;
				// Floors rather than truncates, so -1.5 gives -2.
				case EType.Float: 		return Mathf.FloorToInt(_float);
				case EType.TreeItem: 	return _treeItem == null? 0 : _treeItem.IdHash;
				case EType.Color:		{
					int result = 0;
					// Packs RGBA bytes with red in the high byte; the Colour getter reverses this.
					// Opaque red (1,0,0,1) gives 0xFF0000FF, which is -16776961 as an int.
					result += (int)(_vector4.x * 255.0f) << 24;
					result += (int)(_vector4.y * 255.0f) << 16;
					result += (int)(_vector4.z * 255.0f) <<  8;
					result += (int)(_vector4.w * 255.0f)      ;
					return result;
				}
				case EType.Vector2: 	return (int)(_vector4.magnitude);
				case EType.Vector3: 	return (int)(_vector4.magnitude);
				case EType.DateTime: 	return (int)_datetime.Ticks;
				case EType.String: 		
				{
					bool b = int.TryParse(ToString(), out _int);								
					// A failed parse gives 0, so "3.5" reads as 0.
					int result = b? _int : 0;
					
					if (requestedType == typeof(int) || requestedType == typeof(System.Object))
					{
						requestedType = typeof(int);
						_int = result;
						type = EType.Int;
					}
					
					return result;
				}
				default: 				return 0;
			}
		}
		set
		{ 
			isDirty = isDirty || _int != value;
			_int = value; 
			type = EType.Int;
			dirtyString = true;
		}
	}
	
	/// <summary>
	/// Gets or sets the float.
	/// </summary>
	public float Float
	{
		get
		{
			switch(type)
			{
				case EType.Bool: 		return _bool? 1.0f : 0.0f;
				case EType.Int: 		return _int;
				case EType.Float: 		return _float;
				case EType.TreeItem: 	return _treeItem == null? 0 : _treeItem.IdHash;
				// Uses the standard luma weights for brightness; alpha is ignored.
				case EType.Color:		return GetIntensity();
				case EType.Vector2: 	return _vector4.magnitude;
				case EType.Vector3: 	return _vector4.magnitude;
				case EType.DateTime: 	return _datetime.Ticks;
				case EType.String: 		
				{
					bool b = float.TryParse(ToString(), out _float);					
					float result = b? _float : 0.0f;
					
					if (requestedType == typeof(float) || requestedType == typeof(System.Object))
					{
						requestedType = typeof(float);
						_float = result;
						type = EType.Float;
					}
					
					return result;
				}
				default: 				return 0.0f;
			}
		}
		set
		{ 
			isDirty = isDirty || _float != value;
			_float = value; 
			type = EType.Float;
			dirtyString = true;
		}
	}
	
	/// <summary>
	/// Gets or sets the TreeItem.
	/// </summary>
	public TreeItem TreeItem
	{
		get
		{
			switch(type)
			{
				case EType.TreeItem: 	return _treeItem;
				case EType.String: 		
				{
					// Resolves the string as a path from the owner's root, so Owner must be set
					// before this is read. An unresolved path is stored as null, and ToString then
					// writes an empty string.
					TreeItem parent = _owner.RootParent;
					TreeItem result = parent.getItem(_string);
					
					if (requestedType == typeof(TreeItem) || requestedType == typeof(System.Object))
					{
						requestedType = typeof(TreeItem);
						_treeItem = result;
						type = EType.TreeItem;
					}
					
					return result;
				}
				default: 				return null;
			}
		}
		set
		{ 
			isDirty = isDirty || _treeItem != value;
			_treeItem = value; 
			type = EType.TreeItem;
			dirtyString = true;
		}
	}
	
	
	/// <summary>
	/// Gets or sets a DateTime.
	/// </summary>
	public DateTime DateTime
	{
		get
		{
			switch(type)
			{
				case EType.DateTime: 	return _datetime;
				case EType.String: 		
				{
					long tmp;
					bool b = long.TryParse(ToString(), out tmp);
					// Reads the ToBinary form written by ToString. Unparsable text gives MinValue.
					DateTime result = b? DateTime.FromBinary(tmp) : DateTime.MinValue;
					
					if (requestedType == typeof(System.DateTime) || requestedType == typeof(System.Object))
					{
						requestedType = typeof(System.DateTime);
						_datetime = result;
						type = EType.DateTime;
					}
					
					return result;
				}
				default: 				return DateTime.MinValue;
			}
		}
		set
		{ 
			isDirty = isDirty || _datetime != value;
			_datetime = value; 
			type = EType.DateTime;
			dirtyString = true;
		}
	}
	
	private float GetIntensity()
	{
		float intensity = 0.0f;
		intensity += _vector4.x * 0.2989f;
		intensity += _vector4.y * 0.5870f;
		intensity += _vector4.z * 0.1140f;
		return intensity;
	}
	
	/// <summary>
	/// Gets or sets a Colour.
	/// </summary>
	public Color Colour
	{
		get
		{
			switch(type)
			{
				case EType.Bool: 		{
					return _bool? Color.white : Color.black;
				}
				case EType.Int: 		{
					Color result;
    				result.r = ((_int >> 24) & 0xFF) / 255.0f;    /* r */
    				result.g = ((_int >> 16) & 0xFF) / 255.0f;    /* g */
    				result.b = ((_int >> 8) & 0xFF) / 255.0f;    /* b */
    				result.a = (_int & 0xFF) / 255.0f;    /* a */
					return result;
				}
				case EType.Float: 		{
					Color result;	
					// Clamps to 0..1 and returns an opaque grey.
					float newVal = Mathf.Min(1.0f, _float);
					newVal = Mathf.Max(0.0f, newVal);
					result.r = newVal;
					result.g = newVal;
					result.b = newVal;
					result.a = 1.0f;
					return result;
				}
				case EType.TreeItem:	return Color.black;;
				case EType.Color: 		{
					Color result;
					result.r = _vector4.x;
					result.g = _vector4.y;
					result.b = _vector4.z;
					result.a = _vector4.w;
					return result;
				}
				case EType.Vector2: 	return Color.black;
				case EType.Vector3: 	{
					Color result;
					result.r = _vector4.x;
					result.g = _vector4.y;
					result.b = _vector4.z;
					result.a = 1.0f;
					return result;
				}
				case EType.DateTime: 	return Color.black;;
				case EType.String: 		
				{
					Color result;
					string value = ToString();
					string[] parts = value.Split(',');
					
					// "r,g,b[,a]" uses decimal 0–255 channels, and alpha defaults to 1. int.Parse
					// throws on non-integer parts.
					if (parts.Length >= 3)
					{
						_vector4.x = int.Parse(parts[0]) / 255.0f;
						_vector4.y = int.Parse(parts[1]) / 255.0f;
						_vector4.z = int.Parse(parts[2]) / 255.0f;
						if (parts.Length > 3)
							_vector4.w = int.Parse(parts[3]) / 255.0f;
						else
							_vector4.w = 1.0f;
					}
					else
					{
						// Anything else is read as hex RRGGBBAA. A six-digit "FF0000" becomes
						// 0x00FF0000, which is red 0, green 1, blue 0, alpha 0.
						bool b = int.TryParse(ToString(),System.Globalization.NumberStyles.AllowHexSpecifier | System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture,out _int);
						int tmp = b? _int : 0;
						_vector4.x = ((tmp >> 24) & 0xFF) / 255.0f;    /* r */
	    				_vector4.y = ((tmp >> 16) & 0xFF) / 255.0f;    /* g */
	    				_vector4.z = ((tmp >> 8) & 0xFF) / 255.0f;    /* b */
	    				_vector4.w = (tmp & 0xFF) / 255.0f;    /* a */	
					}
					
					result.r = _vector4.x;
					result.g = _vector4.y;
					result.b = _vector4.z;
					result.a = _vector4.w;
					
					// _string is left untouched, so ToString still returns the text in its
					// original form.
					if (requestedType == typeof(Color) || requestedType == typeof(System.Object))
					{
						requestedType = typeof(Color);
						type = EType.Color;
					}
					
					
					return result;
				}
				default: 				return Color.black;
			}
		}
		set
		{
			isDirty = isDirty || _vector4.x != value.r || _vector4.y != value.g || _vector4.z != value.b || _vector4.w != value.a;
			_vector4.x = value.r;
			_vector4.y = value.g;
			_vector4.z = value.b;
			_vector4.w = value.a;
			type = EType.Color;
			dirtyString = true;
		}
	}
	
	/// <summary>
	/// Gets or sets a vector3.
	/// </summary>
	public Vector3 Vector3
	{
		get
		{
			switch(type)
			{
				case EType.Bool: 		return Vector3.zero;
				case EType.Int: 		{
					Vector3 result;
					result.x = _int;
					result.y = _int;
					result.z = _int;
					return result;
				}
				case EType.Float: 		{
					Vector3 result;
					result.x = _float;
					result.y = _float;
					result.z = _float;
					return result;
				}
				case EType.TreeItem:	return Vector3.zero;
				case EType.Color: 		{
					Vector3 result;
					result.x = _vector4.x;
					result.y = _vector4.y;
					result.z = _vector4.z;
					return result;
				}
				case EType.Vector2: 	{
					Vector3 result;
					result.x = _vector4.x;
					result.y = _vector4.y;
					result.z = 0.0f;
					return result;
				}
				case EType.Vector3: 	{
					Vector3 result;
					result.x = _vector4.x;
					result.y = _vector4.y;
					result.z = _vector4.z;
					return result;
				}
				case EType.DateTime: 	return Vector3.zero;
				case EType.String: 		
				{
					string[] parts = ToString().Split(',');
					float x, y, z;
					// Any missing or unparsable part makes the whole vector zero. _vector4 is
					// overwritten even when the type stays String.
					if (parts.Length < 3 || !float.TryParse(parts[0], out x) || !float.TryParse(parts[1], out y) || !float.TryParse(parts[2], out z))
						x = y = z = 0.0f;
					_vector4 = new Vector4(x,y,z,0.0f);
					Vector3 result;
					
    				result.x = _vector4.x;
    				result.y = _vector4.y;
    				result.z = _vector4.z;
					
					if (requestedType == typeof(Vector3) || requestedType == typeof(System.Object))
					{
						requestedType = typeof(Vector3);
						type = EType.Vector3;
					}
					
					return result;
				}
				default: 				return Vector3.zero;
			}
		}
		set
		{
			isDirty = isDirty || _vector4.x != value.x || _vector4.y != value.y || _vector4.z != value.z;
			_vector4 = new Vector4(value.x, value.y, value.z, 0.0f); 
			type = EType.Vector3;
			dirtyString = true;
		}
	}
	
	/// <summary>
	/// Gets or sets a vector2.
	/// </summary>
	public Vector2 Vector2
	{
		get
		{
			switch(type)
			{
				case EType.Bool: 		return Vector2.zero;
				case EType.Int: 		{
					Vector2 result;
					result.x = _int;
					result.y = _int;
					return result;
				}
				case EType.Float: 		{
					Vector2 result;
					result.x = _float;
					result.y = _float;
					return result;
				}
				case EType.TreeItem:	return Vector2.zero;
				case EType.Color: 		{
					Vector2 result;
					result.x = _vector4.x;
					result.y = _vector4.y;
					return result;
				}
				case EType.Vector2: 	{
					Vector2 result;
					result.x = _vector4.x;
					result.y = _vector4.y;
					return result;
				}
				case EType.Vector3: 	{
					Vector2 result;
					result.x = _vector4.x;
					result.y = _vector4.y;
					return result;
				}
				case EType.DateTime: 	return Vector2.zero;
				case EType.String: 		
				{
					string[] parts = ToString().Split(',');
					float x, y;
					if (parts.Length < 2 || !float.TryParse(parts[0], out x) || !float.TryParse(parts[1], out y))
						x = y = 0.0f;
					_vector4 = new Vector4(x,y,0.0f,0.0f);
					Vector2 result;
					
    				result.x = _vector4.x;
    				result.y = _vector4.y;

					if (requestedType == typeof(Vector2) || requestedType == typeof(System.Object))
					{
						requestedType = typeof(Vector2);
						type = EType.Vector2;
					}
					
					return result;
				}
				default: 				return Vector2.zero;
			}
		}
		set
		{
			isDirty = isDirty || _vector4.x != value.x || _vector4.y != value.y;
			_vector4 = new Vector4(value.x, value.y, 0.0f,0.0f)	; 
			type = EType.Vector2;
			dirtyString = true;
		}
	}
	
	//---------------------------------------------------------------------------------------------------
	//---------------------------------------------------------------------------------------------------
	//---------------------------------------------------------------------------------------------------
	// Stuff that deals with the keyed by type collection
	private T RetrieveInstance<T>(ref bool retrieved) where T:class
	{
		// retrieve all the methods on the type
		MethodInfo[] methods = typeof(T).GetMethods();
		foreach(MethodInfo info in methods)
		{
			if (info.IsStatic && info.Name == "RetrieveInstance")
			{
				ParameterInfo[] parameterInfo = info.GetParameters();
				if (parameterInfo.Length == 1 && parameterInfo[0].ParameterType.ToString() == "System.String")
				{
					// ok we can call this function
					retrieved = true;
					return (T)info.Invoke(null, new object[]{_string});
				}
				break;	// assume only 1 method
			}
		}
		
		// use the default ctor - can throw MissingMethodException
		retrieved = false;
		return (T)Activator.CreateInstance(typeof(T));
	}
	
	/// <summary>
	/// Gets a value for the given type. Note - in order to use genenics in UnityScript, 
	/// you must call XXXX.Value.GetValue<Type>() as there is a known bug (yay :() in UnityScript
	/// with generics if you try to call generics as XXXX.Value.GetValue(Type)
	/// </summary>
	public T GetValue<T>() where T:class
	{
		T returnVal = null;
		// first, is there already an item in the collection for the given value
		if (otherTypes != null && otherTypes.GetIndexForKey<T>() >= 0)
		{
			// get it
			returnVal = otherTypes.Find<T>();
		}

		if (returnVal != null)
		{
			return returnVal;
		}
		
		// if we are here, value has to be null and not in collection, ok do we have an implicit type
		if (typeof(T) == requestedType)
		{
			T returnValue;
			try
			{
				// we are trying to retrieve a type that is of a specified type, but does not exist
				bool b = false;
				returnValue = RetrieveInstance<T>(ref b);

				// Constructor results are stored, switching the type to Custom. Factory results
				// are not stored, so the factory runs again on every call.
				if (b == false)
				{
					// we need to save this value
					SetValue<T>(returnValue);
				}
			}
			catch(MissingMethodException e)
			{
				if (Debug.isDebugBuild)
					Debug.LogError(e.Message + " : there is no default ctor or RetrieveInstance(string) static method on type, which means that we cannot automatically create this type for you. You must assign a value before retreiving it");
				returnValue = null;
			}
			
			if (returnValue == null)
			{
				if (Debug.isDebugBuild)
					Debug.LogWarning("GetValue<T> returning null reference");
			}
			
			return returnValue;
		}
		// else return NULL
		return null;
	}
	
	/// <summary>
	/// Sets a value for the given type. Note - in order to use genenics in UnityScript, 
	/// you must call XXXX.Value.SetValue<Type>() as there is a known bug (yay :() in UnityScript
	/// with generics if you try to call generics as XXXX.Value.SetValue(Type)
	/// </summary>
	/// <param name='val'>
	/// Value to set
	/// </param>
	public void SetValue<T>(T val) where T:class
	{
		// if we already exist, replace the old one
		if (otherTypes == null)
			otherTypes = new System.Collections.Generic.KeyedByTypeCollection<object>();
		
		// One entry per type: a new value replaces an earlier one of the same type.
		int index = otherTypes.GetIndexForKey<T>();
		if (index < 0)
			otherTypes.Add(val);
		else
			otherTypes[index] = val;
		
		// After this, String returns the last text, and other typed getters fall to their default
		// case.
		type = EType.Custom;
	}
	
	/// <summary>
	/// Gets or sets, a game object.
	/// </summary>
	public GameObject GameObject
	{
		get {return GetValue<GameObject>();}
		set {SetValue(value);}
	}
	
	/// <summary>
	/// Gets or sets, a mesh.
	/// </summary>
	public Mesh Mesh
	{
		get {return GetValue<Mesh>();}
		set {SetValue(value);}
	}
	
	/// <summary>
	/// Gets or sets, a transform.
	/// </summary>
	public Transform Transform
	{
		get {return GetValue<Transform>();}
		set {SetValue(value);}
	}
		
	/// <summary>
	/// Gets or sets, a Texture2D.
	/// </summary>
	public Texture2D Texture2D
	{
		get {return GetValue<Texture2D>();}
		set {SetValue(value);}
	}
	
	/// <summary>
	/// Gets or sets, a Material.
	/// </summary>
	public Material Material
	{
		get {return GetValue<Material>();}
		set {SetValue(value);}
	}
	
	/// <summary>
	/// Gets or sets, an AnimationClip.
	/// </summary>
	public AnimationClip AnimationClip
	{
		get {return GetValue<AnimationClip>();}
		set {SetValue(value);}
	}
	
	/// <summary>
	/// Gets or sets, a Font.
	/// </summary>
	public Font Font
	{
		get {return GetValue<Font>();}
		set {SetValue(value);}
	}
	
	/// <summary>
	/// Gets or sets, a GUISkin.
	/// </summary>
	public GUISkin GUISkin
	{
		get {return GetValue<GUISkin>();}
		set {SetValue(value);}
	}
	
	/// <summary>
	/// Gets or sets, a GameItem.
	/// </summary>
	public GameItem GameItem
	{
		get {return GetValue<GameItem>();}
		set {SetValue(value);}
	}	
	
	/// <summary>
	/// Gets or sets, a methodInfo.
	/// </summary>
	public List<MethodInfo> Methods
	{
		// This list is not copied by copyFieldsFrom.
		get {return _methodInfo;}
		set {_methodInfo = value;}
	}	
}
