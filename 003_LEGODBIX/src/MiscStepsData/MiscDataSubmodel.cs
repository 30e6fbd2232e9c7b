/*
 * Serializable record that holds a submodel id and its paths; ToString returns the JsonUtility
 * JSON of the object.
 */
using System;
using System.Collections.Generic;
using LEGO.DBIX.MiscStepsData;
using UnityEngine;

namespace LEGO.DBIX.MiscStepsData
{
	[Serializable]
	public class MiscDataSubmodel
	{
		public string id;
		public List<MiscDataPath> paths;
		public override string ToString()
		{
			return $"{JsonUtility.ToJson(this)}";
		}
	}
}
