using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the game's sound effects. The scene holds one AudioScript with an AudioSource; the
/// clips are loaded from Resources/Sounds/&lt;name&gt; on first use and kept. The mute button's
/// AudioListener.volume silences them, as it does every sound.
/// </summary>
public class AudioScript : MonoBehaviour {

	static AudioScript instance;

	AudioSource source;
	Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>( );

	void Awake( ) {
		instance = this;
	}

	void OnDestroy( ) {
		if( instance == this ) {
			instance = null;
		}
	}

	/// <summary>
	/// Plays the named sound once, over whatever else is playing. Without an AudioScript in the
	/// scene, or for a name with no clip, nothing plays.
	/// </summary>
	public static void Play( string name ) {
		if( instance != null ) {
			instance.PlayClip( name );
		}
	}

	void PlayClip( string name ) {
		if( string.IsNullOrEmpty( name ) ) {
			return;
		}
		AudioClip clip;
		if( !clips.TryGetValue( name, out clip ) ) {
			clip = Resources.Load<AudioClip>( "Sounds/" + name );
			if( clip == null ) {
				Debug.LogWarning( "AudioScript: no sound Sounds/" + name );
			}
			// A missing clip is remembered too, so it is reported once.
			clips[name] = clip;
		}
		if( clip == null ) {
			return;
		}
		if( source == null ) {
			source = GetComponent<AudioSource>( );
			if( source == null ) {
				return;
			}
		}
		source.PlayOneShot( clip );
	}
}
