/*
 * Before the first scene loads, adds tuple converters for Vector2, Vector3, Quaternion and Color,
 * plus a motion-part converter over Vector3 and Quaternion, to the default Mech3DotNet JSON
 * converters. It then sets the global Settings.Serialization to serializer settings built from
 * that list.
 */
using UnityEngine;
using Mech3DotNet;
using Mech3DotNet.Json;
using System;
using Newtonsoft.Json;

public static class UnityJsonConverters {
	[RuntimeInitializeOnLoadMethod (RuntimeInitializeLoadType.BeforeSceneLoad)]
	static void SetupConverters () {
		var converters = Settings.GetDefaultConverters();
		converters.Add(new StructTupleConverter(
			typeof(Vector2),
			new Type[] {
				typeof(float),
				typeof(float)
			}
		));
		converters.Add(new StructTupleConverter(
			typeof(Vector3),
			new Type[] {
				typeof(float),
				typeof(float),
				typeof(float)
			}
		));
		converters.Add(new StructTupleConverter(
			typeof(Quaternion),
			new Type[] {
				typeof(float),
				typeof(float),
				typeof(float),
				typeof(float)
			}
		));
		// Color is registered with three float elements, not four.
		converters.Add(new StructTupleConverter(
			typeof(Color),
			new Type[] {
				typeof(float),
				typeof(float),
				typeof(float)
			}
		));
		converters.Add(new MotionPartConverter<Vector3, Quaternion>());
		Settings.Serialization = Settings.GetSerializerSettings(converters);
		Debug.Log("Unity JSON converters set up");
	}
}
