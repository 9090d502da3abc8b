// Stand-in for CodeStage.AntiCheat.ObscuredTypes.ObscuredInt, an int kept hidden in memory from
// cheat tools. Here it holds the value with a per-instance XOR key and converts to and from int.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredInt
	{
		static readonly Random keys = new Random();

		int key;
		int hidden;

		ObscuredInt(int value) {
			lock (keys) { key = keys.Next(); }
			hidden = value ^ key;
		}

		int Value {
			get { return hidden ^ key; }
		}

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.Value; }
	}
}
