/*
 * Serializable global settings plus the default entity definitions. languageOverride is read when
 * NDefaultDataLoaded arrives, and Unknown there means no override.
 */
using System;
using System.Collections.Generic;
using FullSerializer;
using Zalvivo.Interfaces;
using UnityEngine;

namespace Zalvivo.Data{
	[Serializable]
	[fsObject(MemberSerialization =fsMemberSerialization.OptIn)]
	public class DefaultData {
		[SerializeField]
		public bool enableSocialServices;

		[SerializeField]
		public bool unlockLevelsWithProgression;

		[SerializeField]
		public SystemLanguage languageOverride;

		[SerializeField]
		public int playableLevelsCap;

		[SerializeField]
		public float returnToMenuSeconds;
		[SerializeField]
		public int poolSize;

		[SerializeField]
		public WeatherFormulas weatherFormulas;

		[SerializeField]
		public List<IGameEntityDefinition> entities;
	}
}
