/*
 * Plays a platform-specific intro video before a new game and calls StartGamePanel.StartNewGame
 * when the clip ends, when Escape is pressed, or two seconds after preparation fails. Init picks
 * the clip and resets the state. ShowIntro shows the panel and starts the StartVideo coroutine,
 * which waits up to 30 seconds for preparation. UpdateUi, called each frame by the owner, keeps
 * preparing, drives subtitles, cursor hiding and the skip hint, and reacts to the _timeout flag,
 * which either the coroutine or the player's error event sets. Subtitle and Video are serializable
 * entries filled in the inspector.
 */
using I2.Loc;
using System;
using System.Collections;
using Assets.Scripts.Components.StartScreen;
using Assets.Scripts.UI.Components.StartScreen;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

public class VideoPanel : MonoBehaviour
{
	public MusicPlayer MusicPlayer;
	public VideoPlayer VideoPlayer;
	public GameObject Panel;
	public GameObject ErrorPanel;
	public GameObject BGPanel;
	public TextMeshProUGUI ErrorText;
	public TextMeshProUGUI SubTitleText;
	public CanvasGroup SkipCanvas;
	public Video[] Clips;
	public Subtitle[] Subtitles;
	private bool _videoStarted;
	private bool _timeout;
	private bool _isPreparing;
	private DateTime _cursorTimerStart;
	private DateTime _skipTimerStart;

	private StartGamePanel _startGamePanel;
	private IParentUi _parentUi;

	private DateTime _videoStartTime;

	public void Init(IParentUi parentUi, StartGamePanel startGamePanel)
	{
		_parentUi = parentUi;
		_startGamePanel = startGamePanel;
		// If several entries list the running platform, the last one wins. If none does, the clip
		// already on the player stays.
		foreach (Video video in Clips)
		{
			foreach (RuntimePlatform platform in video.Platforms)
			{
				if (platform == Application.platform)
				{
					VideoPlayer.clip = video.VideoClip;
				}
			}
		}
		// Caps the volume at the lower of music and master volume: music 0.8 with master 0.5 gives
		// 0.5. StartVideo applies it again just before playing.
		VideoPlayer.SetDirectAudioVolume(0, Mathf.Min(GameSettings.Instance.MusicVolume, GameSettings.Instance.MasterVolume));
		_cursorTimerStart = DateTime.UtcNow;
		_skipTimerStart = DateTime.UtcNow;
		BGPanel.SetActive(false);
		SkipCanvas.alpha = 0;
		Panel.SetActive(false);
		ErrorPanel.SetActive(false);
		_isPreparing = false;
		_timeout = false;
		_videoStarted = false;
		SubTitleText.text = "";
		// The panel starts hidden. ShowIntro activates it again, which runs OnEnable and
		// subscribes to the player's error event.
		this.gameObject.SetActive(false);
	}

	public void UpdateUi(World world)
	{
		// Preparation is requested every frame until the player reports it is prepared, even
		// before ShowIntro is called.
		if (!VideoPlayer.isPrepared)
		{
			try
			{
				VideoPlayer.Prepare();
			}
			catch(Exception exc)
			{
				UnityEngine.Debug.LogException(exc);
			}
		}
		
		if (_videoStarted)
		{
			UpdateSubtitles();

			// Hides the cursor after 2 seconds without mouse movement; the movement check further
			// down restarts this timer.
			if ((DateTime.UtcNow - _cursorTimerStart).TotalSeconds > 2)
				UnityEngine.Cursor.visible = false;
			
			var videoPlayer = VideoPlayer.GetComponent<VideoPlayer>();
			long frame = videoPlayer.frame;
			ulong frameCount = VideoPlayer.frameCount;
			
			// Escape skips the intro: the VideoPlayer component is destroyed and the object
			// deactivated before the game starts.
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				UnityEngine.Cursor.visible = true;
				Destroy(VideoPlayer);
				this.gameObject.SetActive(false);
				
				_startGamePanel.StartNewGame();
			}
			
			// Any mouse movement or key press fades the skip hint in over one second and restarts
			// its 2-second timer. The next check fades it out once that time passes.
			if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0 || Input.anyKeyDown)
			{
				SkipCanvas.DOFade(1f, 1f);
				_skipTimerStart = DateTime.UtcNow;
			}

			if ((DateTime.UtcNow - _skipTimerStart).TotalSeconds > 2)
			{
				SkipCanvas.DOFade(0f, 1f);
			}
			
			// frame is negative until a frame is available, hence the first test. The clip counts
			// as finished on its last index: with frameCount 300, it ends at frame 299.
			if (frame >= 0 && (ulong)frame >= frameCount - 1)
			{
				VideoPlayer.Stop();
				VideoPlayer.clip = null;
				Destroy(VideoPlayer);
				Panel.SetActive(false);
				UnityEngine.Cursor.visible = true;
				_startGamePanel.StartNewGame();
			}
		}
		
		if (Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
		{
				UnityEngine.Cursor.visible = true;
				_cursorTimerStart = DateTime.UtcNow;
		}
		
		if (_timeout)
		{
			// Cleared at once, so the error panel and the delayed start are set up only once per
			// failure.
			_timeout = false;
			UnityEngine.Cursor.visible = true;
			ErrorText.text = LocalizationManager.GetTermTranslation("StartScene/Intro/CouldNotPlay");
			BGPanel.SetActive(false);
			ErrorPanel.SetActive(true);
			
			StartCoroutine(StartNewGameDelayed());
		}
		
	}

	/// <summary>
	/// Timing uses wall-clock time since Play, not the player's own clock. The text is cleared on
	/// every call, so nothing shows outside all windows, and where windows overlap the later array
	/// entry wins. TimeStamp 3 with Duration 2 shows the line strictly between 3 and 5 seconds.
	/// </summary>
	private void UpdateSubtitles()
	{
		SubTitleText.text = "";
		foreach(Subtitle subtitle in Subtitles)
		{
			double videoTime = (DateTime.UtcNow - _videoStartTime).TotalSeconds;
			if(videoTime > subtitle.TimeStamp && videoTime < (subtitle.TimeStamp + subtitle.Duration))
			{
				SubTitleText.SetLocalizedString(subtitle.Text.ToString());
			}
		}
	}
	
	public void OnEnable()
	{
		VideoPlayer.errorReceived += VideoPlayer_errorReceived;
	}

	public void OnDisable()
	{
		VideoPlayer.errorReceived -= VideoPlayer_errorReceived;
	}

	public void ShowIntro()
	{
		this.gameObject.SetActive(true);
		MusicPlayer.FadeAllOutAndDestroy();
		
		// Once the video is playing, a repeat call only reactivates the object and fades the
		// music. _isPreparing stops a second coroutine from starting while one is still waiting.
		if (_videoStarted == false)
		{
			_parentUi.ShowLoadingScreen();

			Panel.SetActive(true);
			
			if (!_isPreparing)
			{
				StartCoroutine(StartVideo());
			}
		}
	}
	
	public IEnumerator StartVideo()
	{
		if (!VideoPlayer.isPrepared)
		{
			ErrorText.text = LocalizationManager.GetTermTranslation("StartScene/Intro/LoadIntro");
			ErrorPanel.SetActive(true);
		}

		var start = DateTime.UtcNow;
		_isPreparing = true;
		
		while(!VideoPlayer.isPrepared)
		{
			// After 30 seconds the wait stops and _timeout is set. UpdateUi then shows the error
			// text and starts the game two seconds later.
			if((DateTime.UtcNow - start).TotalSeconds > 30)
			{
				_timeout = true;
				break;
			}
			yield return null;
		}

		if(!_timeout)
		{
			ErrorPanel.SetActive(false);
			BGPanel.SetActive(true);
			Panel.SetActive(true);
			VideoPlayer.SetDirectAudioVolume(0, Mathf.Min(GameSettings.Instance.MusicVolume, GameSettings.Instance.MasterVolume));
			VideoPlayer.Play();
			_videoStarted = true;
			_videoStartTime = DateTime.UtcNow;
		}
	}

	private IEnumerator StartNewGameDelayed()
	{
		// A real-time wait, so the delay does not depend on Time.timeScale.
		yield return new WaitForSecondsRealtime(2f);
		_startGamePanel.StartNewGame();
	}

	private void VideoPlayer_errorReceived(VideoPlayer source, string message)
	{
		// A player error takes the same path as a preparation timeout.
		string errorMessage = $"Could not load video." + message;
		_timeout = true;
		UnityEngine.Debug.LogError(errorMessage);
	}
}

[Serializable]
public class Subtitle
{
	public TranslationTerm Text;
	public float TimeStamp;
	public float Duration;
}

[Serializable]
public class Video
{
	public VideoClip VideoClip;
	public RuntimePlatform[] Platforms;
	
	public Video(VideoClip video, RuntimePlatform[] platforms)
	{
		VideoClip = video;
		Platforms = platforms;
	}
}
