using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;


namespace Fenvaria {

/// <summary>
/// Key value store and type translation table component.
/// </summary>
public class Store : MonoBehaviour {

    /// <summary>
    /// Optional reference to an XML defaults object.
    /// </summary>
    public TextAsset defaultsXml;

    /// <summary>
    /// Load and persist data in PlayerPrefs.
    /// </summary>
    public bool persistent;

    /// <summary>
    /// Whether to obfuscate data persisted in playerprefs.
    /// </summary>
    public bool obfuscate = true;

    /// <summary>
    /// Called when a key has changed.
    /// </summary>
    public event Action<string> changed;

    /// <summary>
    /// Main key value store.
    /// </summary>
    private readonly Dictionary<string, object> _db = new Dictionary<string, object>();

    /// <summary>
    /// List of supported codecs.
    /// </summary>
    private static List<Codec> _codecs = new List<Codec>();

    /// <summary>
    /// List of internal supported codecs.
    /// </summary>
    static Store() {

        // adding codecs: order matters
        _codecs.Add(new IntCodec());
        _codecs.Add(new FloatCodec());
        _codecs.Add(new StringCodec());
        _codecs.Add(new BoolCodec());
        _codecs.Add(new DateTimeCodec());
        _codecs.Add(new Vector2Codec());
        _codecs.Add(new Vector3Codec());
        _codecs.Add(new Vector4Codec());
        _codecs.Add(new XElementCodec());
    }

    /// <summary>
    /// Executed upon boot.
    /// </summary>
    public void Awake() {
        Debug.Log("[i] Store " + name + " boots");
        // load defaults
        LoadDefaults();
        // load persistent data
        if (persistent) {
            if (PlayerPrefs.HasKey(name)) {
                string xml = PlayerPrefs.GetString(name);
                if (obfuscate) {
                    xml = SecurityUtils.Unobfuscate(xml);
                }
                Merge(xml);
            }
            else {
                Debug.Log("[i] PlayerPrefs has no data for key " + name);
            }
        }
    }

    /// <summary>
    /// Load store defaults.
    /// </summary>
    public void LoadDefaults(bool clear = false) {
        if (defaultsXml != null && !String.IsNullOrEmpty(defaultsXml.text)) {
            if (clear) {
                _db.Clear();
            }
            Merge(defaultsXml.text);
        }
    }

    /// <summary>
    /// Callback that save data in PlayerPrefs if persistent flag is set.
    /// </summary>
    private void OnApplicationPause() {
        if (!persistent) {
            return;
        }
        Persist();
    }

    /// <summary>
    /// Callback that save data in PlayerPrefs if persistent flag is set.
    /// </summary>
    private void OnApplicationQuit() {
        if (!persistent) {
            return;
        }
        Persist();
    }

    /// <summary>
    /// Stores persistent data to PlayerPrefs.
    /// </summary>
    public void Persist() {
        var xml = ToXml();
        if (obfuscate) {
            xml = SecurityUtils.Obfuscate(xml);
        }
        PlayerPrefs.SetString(name, xml);
    }

    /// <summary>
    /// Debug print out entire contents of store.
    /// </summary>
    private void Print() {
        Debug.Log("[i] Contents of key value store " + name);
        foreach (var entry in _db) {
            Debug.Log("    " + entry.Value.GetType().ToString() + " " + entry.Key + " -> " + entry.Value.ToString());                
        }
    }

    /// <summary>
    /// Set value of specified key in store.
    /// </summary>
    public void Set<T>(string key, T value) {
        _db[key] = value;	
        FireChanged(key);
    }

    /// <summary>
    /// Get value of specified key from store.
    /// If the key is not set, the default value is returned, if it is passed.
    /// </summary>
    public T Get<T>(string key, T defaultValue = default(T)) {
        if (_db.ContainsKey(key)) {
            var v = _db[key];
            // is it a computed value?
            if (v is ComputedValue) {
                var cmp = v as ComputedValue;
                return (T)cmp.value;
            }
            // regular or explicit value
            return (T)v;
        }
        return defaultValue;
    }

    /// <summary>
    /// Determine whether store contains value with specified key.
    /// </summary>
    public bool HasKey(string key) {
        return _db.ContainsKey(key);
    }

    /// <summary>
    /// Removes the value with specified key from store.
    /// </summary>
    public bool Remove(string key) {
        var removed = _db.Remove(key);
        if (removed) {
            FireChanged(key);
        }
        return removed;
    }

    /// <summary>
    /// Fire the changed event.
    /// </summary>
    private void FireChanged(string key) {
        var firedKeys = new List<string>();
        // fire all dependent computed values
        FireChangedRec(key, firedKeys);
        // fire changed only for the keys that changed
        if (changed != null) {
            foreach (var k in firedKeys) {
                changed(k);
            }
        }
    }

    /// <summary>
    /// Recursively invalidate computed values without firing the changed event.
    /// </summary>
    private void FireChangedRec(string key, List<string> keys) {
        if (keys.Contains(key)) {
            return;
        }
        keys.Add(key);
        foreach (var v in GetDependentComputedValues(key)) {
            v.Invalidate();
            FireChangedRec(v.key, keys); 
        }
    }
    
    /// <summary>
    /// Add computed value to store.
    /// </summary>
    public void Define(string key, string dependencyKeys, Func <Store, object> compute) {
        _db[key] = new ComputedValue(this, key, dependencyKeys, compute);
    }

    /// <summary>
    /// Retrieve computed values that depend on key.
    /// </summary>
    private List<ComputedValue> GetDependentComputedValues(string key) {
        var values = new List<ComputedValue>();
        foreach (var entry in _db) {
            var cmpValue = entry.Value as ComputedValue;
            if (cmpValue == null) {
                continue;
            }
            if (cmpValue.DependsOnKey(key) && !values.Contains(cmpValue)) {
                values.Add(cmpValue);
            }
        }
        return values;
    }

    /// <summary>
    /// Encapsulates a computation that depends on existing key values in a store.
    /// The computation gets invalidated and re-computed whenever the store
    /// fires a change event for a depending key.
    /// </summary>
    private class ComputedValue {

        public readonly Store store;
        public readonly string key;
        public readonly string[] dependencyKeys;
        public readonly Func <Store, object> compute;

        public ComputedValue(
            Store store, string key, string dependency_keys, Func <Store, object> compute) {
            this.store = store;
            this.key = key;
            dependencyKeys = dependency_keys.Split(
                _seps, StringSplitOptions.RemoveEmptyEntries);
            this.compute = compute;
            this._valid = false;
        }

        private static char[] _seps = new char[] { ' ', ',', ';' };
        private bool _valid;
        private object _computedValue;

        public object value {
            get {
                if (!_valid) {
                    _computedValue = compute(store);
                    _valid = true;
                }
                return _computedValue;
            }
        }

        /// <summary>
        /// Whether computation depends on a key.
        /// </summary>
        public bool DependsOnKey(string key) {
            foreach (var depkey in dependencyKeys) {
                if (depkey == key) {
                    return true;	
                }
            }
            return false;
        }

        /// <summary>
        /// Invalidate the compute value.
        /// </summary>
        public void Invalidate() {
            _valid = false;
        }
    }


    /// <summary>
    /// Serialize store to XDocument (push e.g. over the wire).
    /// </summary>
    public XDocument ToXDocument() {
        var doc = new XDocument();
        doc.Add(ToXElement());
        return doc;
    }

    /// <summary>
    /// Serialize to XML element.
    /// </summary>
    public XElement ToXElement() {
        var root = new XElement("store");
        foreach (var entry in _db) {
            if (entry.Value == null || entry.Value is ComputedValue) {
                continue;
            }
            var xml = Encode(entry.Key, entry.Value);
            root.Add(xml);
        }
        return root;
    }

    /// <summary>
    /// Serialize to XML string.
    /// </summary>
    public string ToXml() {
        return ToXDocument().ToString();
    }

    /// <summary>
    /// Merge in XDocument data from peer.
    /// Causes a change event on entries that actually changed.
    /// </summary>
    public void Merge(XDocument doc) {
        var root = doc.Root;
        foreach (var entry in root.Elements()) {
            if (entry.Name != "entry") {
                continue;
            }
            // retrieve entry key
            var keyAttr = entry.Attribute("key");
            if (keyAttr == null) {
                Debug.LogWarning("[i] malformed entry, missing key attribute, ignoring...");
                continue;
            }
            // decode entry value
            var dv = Decode(entry);
            if (dv == null) {
                Debug.LogWarning("[i] malformed entry, can't decode object, ignoring...");
                continue;
            }
            // persist entry
            Set(keyAttr.Value, dv);
        }
    }

    /// <summary>
    /// Merge in XML string data from peer.
    /// </summary>
    public void Merge(string xml) {
        var doc = XDocument.Parse(xml);
        Merge(doc);
    }

    /// <summary>
    /// Encode .NET object into XML entry element.
    /// </summary>
    private static XElement Encode(string key, object value, string encoding = null) {

        var codec = FindCodec(value.GetType(), encoding);
        if (codec == null) {
            Debug.LogWarning("[i] failed to find codec for .NET type " + value.GetType().ToString() 
                + " encoding " + (encoding != null ? encoding : "default"));
            return null;
        }

        var entry = new XElement("entry");
        entry.Add(new XAttribute("type", codec.name));
        entry.Add(new XAttribute("key", key));
        if (encoding != null) {
            entry.Add(new XAttribute("encoding", encoding));
        }
        codec.Encode(value, entry);
        return entry;
    }

    /// <summary>
    /// Decode entity from XML.
    /// </summary>
    private static object Decode(XElement e) {
        var typeAttribute = e.Attribute("type");
        if (typeAttribute == null) {
            Debug.LogWarning("[i] malformed element, can't find type attribute");
            return null;
        }
        // determine optional encoding
        string encoding = null;
        var encodingAttribute = e.Attribute("encoding");
        if (encodingAttribute != null) {
            encoding = encodingAttribute.Value;
        }
        var codec = FindCodec(typeAttribute.Value, encoding);
        if (codec == null) {
            Debug.LogWarning("[i] failed to find codec for type " + typeAttribute.Value + " encoding "
                + (encoding != null ? encoding : "default"));
            return null;
        }             
        return codec.Decode(e);
    }

    private static Codec FindCodec(Type type, string encoding = null) {
        foreach (var codec in _codecs) {
            if (codec.type == type && codec.encoding == encoding) {
                return codec;               
            }
        }
        return null;
    }

    private static Codec FindCodec(string name, string encoding = null) {
        foreach (var codec in _codecs) {
            if (codec.name == name && codec.encoding == encoding) {
                return codec;               
            }
        }
        return null;
    }

    /// <summary>
    /// Encode and decode .NET object to and from XML entity element.
    /// </summary>
    private abstract class Codec {

        public readonly string name;

        public readonly string encoding;

        public readonly Type type;

        public abstract void Encode(object o, XElement e);

        public abstract object Decode(XElement e);

        protected Codec(Type type, string name, string encoding = null) {
            this.name = name;
            this.encoding = encoding;
            this.type = type;
        }

        protected string GetEncodedValue(XElement e) {
            var va = e.Attribute("value");
            if (va != null) {
                return va.Value;
            }
            return e.Value;
        }

        protected int GetIntAttrib(XElement e, string name, int defaultValue = 0) {
            var a = e.Attribute(name);
            if (a == null) {
                return defaultValue;
            }
            int val = 0;
            if (Int32.TryParse(a.Value, out val)) {
                return val;
            }
            return defaultValue;
        }

        protected float GetFloatAttrib(XElement e, string name, float defaultValue = 0) {
            var a = e.Attribute(name);
            if (a == null) {
                return defaultValue;
            }
            float val = 0;
            if (float.TryParse(a.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out val)) {
                return val;
            }
            return defaultValue;
        }
    }

    private class IntCodec : Codec {

        public IntCodec() : base(typeof(int), "int") {
        }

        public override void Encode(object o, XElement e) {
            e.Add(new XAttribute("value", ((int)o).ToString()));
        }

        public override object Decode(XElement e) {
            int val = 0;
            if (Int32.TryParse(GetEncodedValue(e), out val)) {
                return val;
            }
            return 0;
        }
    }

    private class FloatCodec : Codec {

        public FloatCodec() : base(typeof(float), "float") {
        }

        public override void Encode(object o, XElement e) {
            e.Add(new XAttribute("value", ((float)o).ToString("R", CultureInfo.InvariantCulture)));
        }

        public override object Decode(XElement e) {
            float val = 0f;
            if (float.TryParse(GetEncodedValue(e), NumberStyles.Float, CultureInfo.InvariantCulture, out val)) {
                return val;
            }
            return 0f;
        }
    }
 
    private class StringCodec : Codec {

        public StringCodec() : base(typeof(string), "string") {
        }

        public override void Encode(object o, XElement e) {
            e.Value = (string)o;
        }

        public override object Decode(XElement e) {
            return GetEncodedValue(e);
        }
    }       

    private class BoolCodec : Codec {

        public BoolCodec() : base(typeof(bool), "bool") {
        }

        public override void Encode(object o, XElement e) {
            e.Add(new XAttribute("value", (bool)o ? "true" : "false"));
        }

        public override object Decode(XElement e) {
            return GetEncodedValue(e) == "true";
        }
    }       

    private class DateTimeCodec : Codec {

        public DateTimeCodec() : base(typeof(DateTime), "datetime") {
        }

        public override void Encode(object o, XElement e) {
            var value = (DateTime)o;
            e.Add(new XAttribute("year", value.Year));
            e.Add(new XAttribute("month", value.Month));
            e.Add(new XAttribute("day", value.Day));
            e.Add(new XAttribute("hour", value.Hour));
            e.Add(new XAttribute("minute", value.Minute));
            e.Add(new XAttribute("second", value.Second));
        }

        public override object Decode(XElement e) {
            var year = GetIntAttrib(e, "year");
            var month = GetIntAttrib(e, "month");
            var day = GetIntAttrib(e, "day");
            var hour = GetIntAttrib(e, "hour");
            var minute = GetIntAttrib(e, "minute");
            var second = GetIntAttrib(e, "second");
            return new DateTime(year, month, day, hour, minute, second);
        }
    }       

    private class Vector2Codec : Codec {

        public Vector2Codec() : base(typeof(Vector2), "Vector2") {
        }

        public override void Encode(object o, XElement e) {
            var value = (Vector2)o;
            e.Add(new XAttribute("x", value.x));
            e.Add(new XAttribute("y", value.y));
        }

        public override object Decode(XElement e) {
            var x = GetFloatAttrib(e, "x");
            var y = GetFloatAttrib(e, "y");
            return new Vector2(x, y);
        }
    }       

    private class Vector3Codec : Codec {

        public Vector3Codec() : base(typeof(Vector3), "Vector3") {
        }

        public override void Encode(object o, XElement e) {
            var value = (Vector3)o;
            e.Add(new XAttribute("x", value.x));
            e.Add(new XAttribute("y", value.y));
            e.Add(new XAttribute("z", value.z));
        }

        public override object Decode(XElement e) {
            var x = GetFloatAttrib(e, "x");
            var y = GetFloatAttrib(e, "y");
            var z = GetFloatAttrib(e, "z");
            return new Vector3(x, y, z);
        }
    }       

    private class Vector4Codec : Codec {

        public Vector4Codec() : base(typeof(Vector4), "Vector4") {
        }

        public override void Encode(object o, XElement e) {
            var value = (Vector4)o;
            e.Add(new XAttribute("x", value.x));
            e.Add(new XAttribute("y", value.y));
            e.Add(new XAttribute("z", value.z));
            e.Add(new XAttribute("w", value.w));
        }

        public override object Decode(XElement e) {
            var x = GetFloatAttrib(e, "x");
            var y = GetFloatAttrib(e, "y");
            var z = GetFloatAttrib(e, "z");
            var w = GetFloatAttrib(e, "w");
            return new Vector4(x, y, z, w);
        }
    }       

    private class XElementCodec : Codec {

        public XElementCodec() : base(typeof(XElement), "XElement") {
        }

        public override void Encode(object o, XElement e) {
            var value = (XElement)o;
            e.Add(value);
        }
            
        public override object Decode(XElement e) {
            return e.FirstNode as XElement;
        }
    }
}
}
