/*
 * Describes a gang buff with its type, level and title limits, name, description, scoring and
 * time; the list class pairs a total with rows of these.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class GangBufferEntity
	{
		public int id;
		public int buffType;
		public int limitGangLevel;
		public int limitTitle;
		public string buffName;
		public string bufferDec;
		public int scoring;
		public int time;
	}
	public class GangBufferListEntity
	{
		public int total;
		public List<GangBufferEntity> rows;
	}
}
