// Configs read once from Resources/Config/<Type>.xml; the live profiles, kept on the phone
// (persistentDataPath/<Type>.xml) or else taken from their defaults in Resources/Profile/<Type>.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace NorriLix
{
	public static class Local
	{
		/// <summary>
		/// Each config type is read from Resources once and kept until Reset.
		/// </summary>
		private static Dictionary<Type, BentoConfig> configs = new Dictionary<Type, BentoConfig>();
		private static Katsu katsu;

		public static BentoConfig GetConfig(Type type)
		{
			if (!configs.ContainsKey(type))
			{
				configs[type] = (BentoConfig)Read(type, (Resources.Load("Config/" + type.Name) as TextAsset).text);
			}
			return configs[type];
		}

		public static BentoProfile GetProfile(Type type)
		{
			// Matches the exact type and returns null when no live profile has it.
			return GetProfileKatsu().Objects.Find(p => p.GetType() == type);
		}

		public static Katsu GetProfileKatsu()
		{
			if (katsu == null)
			{
				katsu = new Katsu();
				// One instance per BentoProfile subclass, ordered by type name. katsu is assigned
				// before LoadProfile, so that method's own GetProfileKatsu call returns it rather
				// than building again.
				foreach (Type _type in typeof(BentoProfile).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BentoProfile))).OrderBy(t => t.Name))
				{
					katsu.Objects.Add((BentoProfile)Activator.CreateInstance(_type));
				}
				LoadProfile();
			}
			return katsu;
		}

		// Reads every live profile again from the phone, or from its default.
		public static void LoadProfile()
		{
			foreach (BentoProfile _profile in GetProfileKatsu().Objects)
			{
				Type _type = _profile.GetType();
				string _path = PhonePath(_type);
				TextAsset _default = Resources.Load("Profile/" + _type.Name) as TextAsset;
				// The phone file wins over the default. With neither, _xml is null and CopyInto
				// resets the profile to a fresh instance.
				string _xml = File.Exists(_path) ? File.ReadAllText(_path) : _default != null ? _default.text : null;
				CopyInto(_profile, _xml);
			}
		}

		// Fills the live profile with the fields of the given XML form (a fresh profile when null).
		internal static void CopyInto(BentoProfile profile, string xml)
		{
			Type _type = profile.GetType();
			object _source = xml != null ? Read(_type, xml) : Activator.CreateInstance(_type);
			// Copying field by field keeps the same profile objects in the Katsu list, so
			// references held elsewhere see the new values.
			foreach (FieldInfo _field in _type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
			{
				_field.SetValue(profile, _field.GetValue(_source));
			}
		}

		internal static void SaveProfile()
		{
			// The directory is created first so the writes work on a fresh install; every profile
			// is written, changed or not.
			Directory.CreateDirectory(Application.persistentDataPath);
			foreach (BentoProfile _profile in GetProfileKatsu().Objects)
			{
				File.WriteAllText(PhonePath(_profile.GetType()), _profile.GetXML());
			}
		}

		internal static void Reset()
		{
			configs.Clear();
			// After Reset, the next GetConfig or GetProfileKatsu reads everything again.
			katsu = null;
		}

		private static string PhonePath(Type type)
		{
			return Path.Combine(Application.persistentDataPath, type.Name + ".xml");
		}

		private static object Read(Type type, string xml)
		{
			XmlReaderSettings _settings = new XmlReaderSettings();
			_settings.XmlResolver = null;
			return new XmlSerializer(type).Deserialize(XmlReader.Create(new StringReader(xml), _settings));
		}
	}
}
