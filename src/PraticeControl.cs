/*
 * Runs a score practice screen. It loads one course piece from local files (MusicXML,
 * accompaniment audio, page images and a score database), builds a PlayControl over them, and lets
 * the learner start, pause, stop, replay or watch a demonstration. Starting plays the
 * accompaniment, runs the WaitForStart count-in and then starts PlayControl. From then on Update
 * feeds PlayControl a millisecond timeline taken from the audio DSP clock, and PlayControl calls
 * back NoteInfoListener to move the cursor, count notes and report the end. The isPlaying,
 * isPause, isPlayback and newPlayTag flags are shared by button handlers, coroutines and Update,
 * and ResetVarAndCtrls rebuilds the PlayControl each time the mode changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MusicXml;
using CalrenorUtils;
using CSharpSynth.Synthesis;

public class PraticeControl : MonoBehaviour
{
	public Text txtTitle;

	public GameObject notePrefab;
	public GameObject noteMarkPrefab;
	public List<GameObject> notePrefabs;

	public GameObject endInfoObj;

	//播放组件
	private GameObject objBtnEnd;

	private Score currentScore;
	private PlayControl pc;
	private SynthUtil synUtil = null;

	/// <summary>
	/// Scratch buffer that OnAudioFilterRead fills from the synthesizer on every audio callback,
	/// sized once in Awake.
	/// </summary>
	private float[] sampleBuffer;
	private StreamSynthesizer _midiStreamSynthesizer = null;
	private Metronome metroCtrl = null;

	/// <summary>
	/// Ratio of displayed page height to page height in score database units, set in
	/// ResetVarAndCtrls and used for vertical positions and sizes.
	/// </summary>
	private float scrollHeight = 0f;

	private CourseData courseData;

	//乐谱播放控件
	public Button btnStop;
	public Button btnPause;
	public Button btnStart;
	public Button btnBack;
	public Button btnAccompanimentState;
	public Button btnMetro;
	public Button btnLink;
	public Button btnAgain;
	public Button btnEnd;
	public Button btnClose;
	public Button btnPlayback;

	public GameObject btnAccompanimentStatePanl;
	public GameObject btnMetroPanl;

	public Button btnReplay;

	//播放时间
	public Text txtTimeElapse;

	//开始
	public Image[] start1Arr;

    public Image sliderPlayImg;

	private float sliderPlayMaxValue;



	private float speed;//节拍器速度

	private float beatPoint;//节拍器

	private bool isPlayback;
	private bool isPlaying;
	private bool isScoreFinished;

	private bool isMetro;
	private bool isPause;

	//音频
	AudioSource audioSource;
	private bool isAccompaniment=true;
	private bool isWait;
	private float gain=1;

	//活动乐谱滚动图片
	private RectTransform scrollRT;

    public GameObject panelSound;
    public GameObject panelPlay;

    public Image imgMeasureBG;
    public Image imgSystemCursor;

	//图片集
	private List<RawImage> pngPageList = new List<RawImage> ();
	public GameObject ImagePanl;

	private RawImage targetPngPage;

	private List<ScoreDbTimeline> dbTimeLine;
	private List<ScoreDbNote> dbNote;
	private List<ScoreDbMeasure> dbMeasure;
	private ScoreDbScoreInfo dbScoreInfo;
	//画布的缩放比例
	private float scale;
	//真实图片的显示缩放比
	private float pngScale;

	/// <summary>
	/// Base anchored position for page and cursor, set in Start to (0, firstSystemTopY) before the
	/// first ResetVarAndCtrls call reads it.
	/// </summary>
	private Vector2 offsetForPage;

	/// <summary>
	/// DSP time taken as the start of the accompaniment; resuming from a pause moves it forward so
	/// elapsed time does not count the pause.
	/// </summary>
	private double accompanimentStartTime;
	private double accompanimentPauseTime;
	/// <summary>
	/// Seconds from accompaniment start to the end of the count-in; Update subtracts it so the
	/// score timeline starts at zero when pc.Play is called.
	/// </summary>
	private float preludeTime;
	private List<Measure> measureListForPC_Draw;
	/// <summary>
	/// Set only after pc.Play in WaitForStart, and cleared by ResetVarAndCtrls and EndOfPlayProc;
	/// while it is false Update leaves pc.TimeLine alone.
	/// </summary>
	private bool newPlayTag = false;


	/// <summary>
	/// Layout constants in canvas units: the Y of the active system, the visible height used for
	/// overflow checks, and the margin GetBottomY adds under a measure.
	/// </summary>
	private float firstSystemTopY = -65;
	private float viewHeight = 700;
	private float BottomSpace = 30;

	/// <summary>
	/// Metronome limits in milliseconds: metorTime is the PlayControl total time, and beatPoint is
	/// the timeline position of the next click.
	/// </summary>
	private float metorTime;
	private int rightCount;
	private int errorCount;
	private bool isAllRight=true;

	void Awake(){
		// The synthesizer comes from the shared SynthUtil instance, so OnAudioFilterRead mixes in
		// any note played on it, the count-in and metronome clicks included.
		synUtil = SynthUtil.Instance;
		_midiStreamSynthesizer = synUtil.GetSynthesizer();
		sampleBuffer = new float[4096];
		metroCtrl = new Metronome (synUtil);

        // The accompaniment player is found by the object name "accompaniment" in the scene.
        audioSource = GameObject.Find("accompaniment").GetComponent<AudioSource>();
        sliderPlayImg.fillAmount = 0f;
	}

	void Start(){
        // With no keyboard connected, a saved preference of "usb" triggers a connection attempt;
        // any other value leaves it unconnected.
        if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.NONE)
        {
            var connType = GlobalDataHandle.getUserPreferenceUtil.GetPianoConnType();
            if (connType == "usb")
            {
                KbdReciver.Instance.connect(connType);
            }
        }

		// Order matters: ResetVarAndCtrls needs the score, database tables and page images that
		// LoadResource fills, and it also reads offsetForPage. InitButtons reads the clip length
		// loaded here.
		LoadResource ();

		offsetForPage = new Vector2 (0, firstSystemTopY);

		ResetVarAndCtrls ();

		InitButtons ();
	}

	private void LoadResource(){
        int index = GlobalDataHandle.SelectedCourse;
        // A course index of zero or less falls back to course 1. The music index is zero-based
        // here but passed plus one to the resource path lookup.
        if (index <= 0)
        {
            index = 1;
        }
        courseData = ConfigDataHandle.Instance.LoadCouseData(GlobalDataHandle.SelectedBook, index);
        txtTitle.text = courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].name;
        
        var resPath = MusicResourcePath.GetMusicResourcePath(GlobalDataHandle.SelectedBook,index, GlobalDataHandle.SelectedMusicIndex + 1);

        string xmlCont;
        WWW www = new WWW("file://" + resPath.xmlPath);
        // Each WWW load is spun on until done, so the score text, audio clip and images are all
        // ready before the method returns.
        while (!www.isDone)
        {
        }
        xmlCont = www.text;

        WWW www1 = new WWW("file://" + resPath.mp3Path);
        while (!www1.isDone)
        {
        }
        this.audioSource.clip = www1.GetAudioClip();

        // Pages are appended in pngList order, so pngPageList[page - 1] is the image for a
        // database page number.
        for (int i = 0; i < resPath.pngList.Count; i++)
        {
           LoadImage(resPath.pngList[i]);
        }

        currentScore = new Score(xmlCont);
        //加载数据文件（乐谱数据库文件）
        speed = (float)courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].speed;

        ScoreDatabase dbRes = new ScoreDatabase(resPath.dbPath);
        dbTimeLine = dbRes.GetTimeLineTable();

        dbMeasure = dbRes.GetMeasureTable();

        dbNote = dbRes.GetNoteTable();

        dbScoreInfo = dbRes.GetScoreInfo(dbMeasure);
        dbRes.CloseSqlConnection();
    }
	/// <summary>
	/// Puts the session back to its first note: it clears counters and flags, rebuilds the
	/// PlayControl for the current isPlayback mode and recomputes the scale factors from the first
	/// page image. Callers must set isPlayback before calling it.
	/// </summary>
	private void ResetVarAndCtrls(){
		beatPoint = 0f;
		rightCount=0;
		errorCount = 0;
		isScoreFinished = false;
		endInfoObj.SetActive (false);
		measureListForPC_Draw = currentScore.GetPart (1).GetMeasureList();

		newPlayTag = false;

		dbScoreInfo.tempo = speed;

		// Example: a page image 1400 high over a database pageHeight of 2800 gives scale 0.5; with
		// a local Y scale of 0.8, pngScale is 0.4.
		scale = pngPageList [0].rectTransform.sizeDelta.y / dbScoreInfo.pageHeight;
		pngScale = scale * pngPageList [0].rectTransform.localScale.y;

		SetUpPlayCtrl ();

		int staffCount = courseData.musicInfo [GlobalDataHandle.SelectedMusicIndex].staffCount;
		// A single-staff piece has a shorter system, so the cursor and measure highlight are
		// shrunk to 40 percent height.
		if (staffCount == 1) {
			//线高，遮罩
			imgSystemCursor.transform.localScale = new Vector3 (1, 0.4f, 1);
			imgMeasureBG.transform.localScale = new Vector3 (1, 0.4f, 1);
		}

		SetupScoreDisplay (1);
	}
		
	private void SetUpPlayCtrl(){
		
		// NoteInfoListener is passed as the per-note callback, so score progress reaches this
		// class only through it.
		pc = new PlayControl(dbScoreInfo, dbTimeLine, dbMeasure, dbNote, notePrefab, noteMarkPrefab, pngPageList, NoteInfoListener, null);

		if (isPlayback) {
			// Demonstration mode sets every one of the Count + 1 entries to -1.
			List<int[]> modeArr = new List<int[]> ();
			int[] parr = new int[measureListForPC_Draw.Count+1];
			for (int i = 0; i <= measureListForPC_Draw.Count; i++) {
				parr [i] = -1;
			}
			modeArr.Add (parr);
			modeArr.Add (parr);
			pc.SetInputInfo (modeArr, null, PlayControl.WAIT_STATUS.NOWAIT, PlayControl.CHECK_FLAG.TIME, PlayControl.INPUT_LEVEL.EASY);
		} else {
			List<int[]> modeArr = new List<int[]> ();
			// Practice mode maps each index to itself except indices listed in teacherMeasureList,
			// which get -1. Example: 4 measures and a list of {2, 3} give [0, 1, -1, -1, 4]. The
			// same array object is added twice.
			int[] parr = new int[measureListForPC_Draw.Count+1];
			for (int i = 0; i <= measureListForPC_Draw.Count; i++) {
				parr [i] = i;
				if (courseData.musicInfo [GlobalDataHandle.SelectedMusicIndex].teacherMeasureList != null && courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].teacherMeasureList.Length>0){
                    for (int j = 0; j < courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].teacherMeasureList.Length; j++)
                    {
                        var curJ = courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].teacherMeasureList[j];
                        if (curJ == i)
                        {
                            parr[i] = -1;
                            continue;
						}else{
							continue;
						}
				   }
                }

			}
			modeArr.Add (parr);
			modeArr.Add (parr);
			pc.SetInputInfo (modeArr, null, PlayControl.WAIT_STATUS.NOWAIT, PlayControl.CHECK_FLAG.TIME, PlayControl.INPUT_LEVEL.EASY);
		}

		// The PlayControl total time caps how far Update keeps clicking the metronome.
		metorTime = pc.TotleTime;
	}
		
	//设置当前活动乐谱位置
	private void SetupScoreDisplay(int crtNote, bool isEnd=false){

		int firstMeasureNum = dbMeasure [0].number;

		if (crtNote < 1) {
			return;
		}
		int measureNum = dbNote [crtNote-1].measureNum;
		// Measures are indexed by their number minus the first measure's number, so the table must
		// be contiguous and in order.
		var curMeasure = dbMeasure [measureNum - firstMeasureNum];


		bool isInReturnSystem = false;

		int systemCount = dbScoreInfo.pages [curMeasure.page - 1].systems.Count;

		float noteOffsetY = 0;
		float systemBottomY = 0;

		// On the last system of a page the page is not scrolled further. It stays pinned at the
		// previous system, and the cursor moves down by noteOffsetY instead.
		if (systemCount == curMeasure.system) {//读取小节是此乐谱最后一谱行	
			isInReturnSystem = true;
			if (systemCount > 1) {
				// Walks back from the measure before the current one to the last measure whose
				// system is above the final one, which is the previous system's row.
				int lastSystemFirstInMeasure = measureNum - firstMeasureNum - 1;
				while (dbMeasure [lastSystemFirstInMeasure].system >= systemCount) {//上一行
					--lastSystemFirstInMeasure;
				}
				systemBottomY = dbMeasure [lastSystemFirstInMeasure].top_y*scale;
				noteOffsetY = (curMeasure.top_y - dbMeasure [lastSystemFirstInMeasure].top_y) * scale;
			}
		}

		var vector = new Vector2 (curMeasure.width * scale , curMeasure.height * scale);
		imgMeasureBG.rectTransform.sizeDelta = vector;

		vector = new Vector2 (3, curMeasure.height * scale);
		imgSystemCursor.rectTransform.sizeDelta =vector ;

		Vector2 pnlPos = new Vector2 (offsetForPage.x, offsetForPage.y + curMeasure.top_y * scale);

		Vector2 cursorBvgPos;
		cursorBvgPos = new Vector2 ();

		// Example with scale 0.5: current top_y 1000, previous system top_y 800, height 200. Then
		// systemBottomY is 400, noteOffsetY is 100 and allBottom is 335. Overflow is
		// (1000+200+30)*0.5 - 335 - 700 = -420, so the page sits at 335 and the cursor Y at -165.
		if (isInReturnSystem && systemCount != 1) {//若不为乐谱第一行，判断是否为折返谱行

			float bottomY = GetBottomY (measureNum);
			float allBottom = systemBottomY + firstSystemTopY;
			float overflow = bottomY*scale - allBottom - viewHeight;
			if (overflow > 0) {//底部线，大于可视区域底部
				pnlPos = new Vector2 (offsetForPage.x, allBottom + overflow);
				cursorBvgPos = new Vector2(offsetForPage.x + curMeasure.left_x * pngScale, firstSystemTopY-noteOffsetY+overflow);
			} else {
				pnlPos = new Vector2 (offsetForPage.x, allBottom);
				cursorBvgPos = new Vector2(offsetForPage.x + curMeasure.left_x * pngScale, firstSystemTopY-noteOffsetY);
			}
		} else {
			cursorBvgPos = new Vector2(offsetForPage.x + curMeasure.left_x * pngScale, firstSystemTopY);
		}

		// Only the page holding the current measure is active; switching pages hides the previous
		// one.
		if (targetPngPage == null || targetPngPage != pngPageList [curMeasure.page - 1]) {

			if (targetPngPage != null) {
				targetPngPage.gameObject.SetActive (false);
			}

			targetPngPage = pngPageList [curMeasure.page - 1];
			targetPngPage.gameObject.SetActive (true);
		} 

		targetPngPage.rectTransform.anchoredPosition =pnlPos;

		Vector2 cursorPos = new Vector2 (cursorBvgPos.x + dbNote [crtNote - 1].x * pngScale, cursorBvgPos.y);
		if (isEnd) {
			cursorPos.x = cursorBvgPos.x + curMeasure.width * scale - 20;
		}
		imgSystemCursor.rectTransform.anchoredPosition = cursorPos;

		imgMeasureBG.rectTransform.anchoredPosition = cursorBvgPos;
	}

	/// <summary>
	/// Returns a measure's bottom plus BottomSpace in unscaled database units; the caller applies
	/// scale.
	/// </summary>
	private float GetBottomY(int measureNum){
		int firstMeasureNum = dbMeasure [0].number;
		var measure = dbMeasure [measureNum - firstMeasureNum];
		float bottomY = measure.top_y + measure.height + BottomSpace;
		return bottomY;
	}

	private void InitButtons(){

        //播放
        btnPlayback.onClick.AddListener(delegate ()
        {
            OnBtnPlayback();
        });
        // The demonstration button is shown only when the course's practice settings enable
        // accompaniment.
        btnPlayback.gameObject.SetActive(courseData.musicPractice.accompaniment);

        //开始/暂停
        btnStart.onClick.AddListener(delegate ()
        {
            OnBtnStart();
        });

        

        // The progress bar's maximum is the accompaniment length in seconds, or 0 when no clip
        // loaded.
        if (this.audioSource.clip!=null)
        {
            sliderPlayMaxValue = audioSource.clip.length;
        }
        else
        {
            sliderPlayMaxValue = 0;
        }
        
        btnStop.enabled = false;

        //关闭
        btnStop.onClick.AddListener(delegate()
        {
			OnBtnStop();
        });

		btnAccompanimentState.onClick.AddListener (delegate () {
			OnBtnAccompaniment ();
		});
		btnMetro.onClick.AddListener (delegate () {
			OnBtnMetro ();
		});

		btnBack.onClick.AddListener (delegate () {
			OnBtnBack ();
		});
		btnEnd.onClick.AddListener (delegate () {
			OnBtnBack ();
		});
		btnAgain.onClick.AddListener (delegate () {
			OnBtnAgain ();
		});
        btnReplay.onClick.AddListener(delegate ()
        {
            OnBtnReplay();
        });
    }

    /// <summary>
    /// Stops, then calls OnBtnStart by name after half a second, which starts a fresh count-in
    /// because OnBtnStop cleared isPlaying.
    /// </summary>
    private void OnBtnReplay()
    {
        OnBtnStop();

        Invoke("OnBtnStart", 0.5f);
    }

		//播放示范
	void OnBtnPlayback(){

		if (isPlayback == false) {

            panelPlay.SetActive(false);
            panelSound.SetActive(false);

			isPlayback = true;
			ResetVarAndCtrls ();

            if (courseData.musicPractice.accompaniment)
            {
                //播放伴奏
                audioSource.Play();

                accompanimentStartTime = AudioSettings.dspTime;
                // The count-in coroutine is started by name so StopCoroutine with the same name
                // can cancel it.
                StartCoroutine("WaitForStart");
            }

            Sprite sp = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止示范");
            btnPlayback.GetComponent<Image>().sprite = sp;
		} else {

            panelPlay.SetActive(true);
            panelSound.SetActive(true);

			StopCoroutine ("WaitForStart");
			audioSource.Stop ();

			foreach (Image start in start1Arr)
			{
				if (start != null)
				{
					start.gameObject.SetActive(false);
				}
				
			}

			Sprite sp = Resources.Load<Sprite>("Texture/ScorePratice/V2/示范");
			btnPlayback.GetComponent<Image>().sprite = sp;
			isPlayback = false;
			isPlaying = false;

            SetPercentage(0f);
			ResetVarAndCtrls ();

		}
	}

    //伴奏
    void OnBtnAccompaniment()
    {
        Debug.Log("OnBtnAccompaniment");

        
        btnAccompanimentStatePanl.SetActive(true);
        btnMetroPanl.SetActive(false);

        isAccompaniment = true;

        audioSource.mute = false;
        isMetro = false;
        gain = 0;
    }

    //节拍器
    void OnBtnMetro()
    {
        Debug.Log("OnBtnMetro");

        
        btnAccompanimentStatePanl.SetActive(false);
        btnMetroPanl.SetActive(true);

        isAccompaniment = false;

        audioSource.mute = true;
        isMetro = true;
        gain = 1;
    }

	void OnBtnClose()
	{
		btnStart.enabled = true;
	}

    /// <summary>
    /// One button with three roles: start when not playing, resume when paused, otherwise pause.
    /// </summary>
    void OnBtnStart()
    {
        if (!isPlaying)
        {
            // Practising without a connected keyboard is refused here except in the macOS editor.
            if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.NONE && Application.platform != RuntimePlatform.OSXEditor)
            {
                ToastMessage.ShowMessage("请先返回主界面连接钢琴", "Canvas", 2000);
                return;
            }
            btnPlayback.gameObject.SetActive(false);
            SetPercentage(0f);
            beatPoint = 0;//节拍器
            rightCount = 0;
            errorCount = 0;
            //伴奏
            audioSource.Play();
            accompanimentStartTime = AudioSettings.dspTime;

            StartCoroutine("WaitForStart");

            Sprite sp = Resources.Load<Sprite>("Texture/ScorePratice/V2/暂停-关闭");
            btnStart.GetComponent<Image>().sprite = sp;

            sp = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止-滑动");
            btnStop.GetComponent<Image>().sprite = sp;

            // The start button stays disabled until WaitForStart finishes the count-in and enables
            // it again.
            btnStart.enabled = false;
            btnStop.enabled = true;
        }//正常暂停
        else if (isPause)
        {

            isPause = false;
            Sprite sp = Resources.Load<Sprite>("Texture/ScorePratice/V2/暂停-滑动");
            btnStart.GetComponent<Image>().sprite = sp;

            audioSource.UnPause();
            // Shifts the start time by the paused span. Example: start at 10 s, pause at 25 s,
            // resume at 40 s gives a new start of 25 s, so at 41 s the elapsed time reads 16 s.
            float pauseTime = (float)(accompanimentPauseTime - accompanimentStartTime);
            double currTime = AudioSettings.dspTime;
            accompanimentStartTime = currTime - pauseTime;
        }
        else
        {

            //音频计时
            accompanimentPauseTime = AudioSettings.dspTime;

            Sprite sp = Resources.Load<Sprite>("Texture/ScorePratice/V2/开始-滑动");
            btnStart.GetComponent<Image>().sprite = sp;

            audioSource.Pause();
            isPause = true;
        }

    }

    //关闭
    void OnBtnStop()
    {
        //停止
        audioSource.Stop();
        // Stops every coroutine on this component, so the count-in, the demonstration timer and
        // WaitForAudioComplete all end here.
        StopAllCoroutines();

        foreach (Image start in start1Arr)
        {
            if (start != null)
            {
                start.gameObject.SetActive(false);
            }

        }

        btnStart.gameObject.SetActive(true);
        btnStop.enabled = false;
        btnStart.enabled = true;

        btnPlayback.enabled = true;
        isPlayback = false;

        btnAccompanimentState.enabled = true;

        btnPlayback.gameObject.SetActive(courseData.musicPractice.accompaniment);

        Sprite sp = Resources.Load<Sprite>("Texture/ScorePratice/V2/开始-滑动");
        btnStart.GetComponent<Image>().sprite = sp;

        sp = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止-关闭");
        btnStop.GetComponent<Image>().sprite = sp;

        SetPercentage(0f);

        isPlaying = false;
        isPause = false;
        isScoreFinished = false;

        ResetVarAndCtrls();
    }

	/// <summary>
	/// Count-in and start of the timeline. A beat lasts 60 / speed seconds, and the count-in covers
	/// the last two measures of the prelude. It waits out the earlier prelude beats, then clicks
	/// once per beat while turning off one countdown image per click.
	/// </summary>
	IEnumerator WaitForStart()
	{


		isPlaying = true;
		float time = 60 / speed;

		Debug.Log ("isMetro " + isMetro);
		if (isMetro) {
			gain = 1;
		} else {
			gain = 0;
		}

		if (isAccompaniment) {
			audioSource.mute = false;
		} else {
			audioSource.mute = true;
		}

		int measureBeats = currentScore.GetFirstMeasureBeats ();
		// Example: 4 beats per measure at speed 120 with preludeCount 4 gives 0.5 s beats,
		// beatCount 8 and preludeBeats 16. That is a 4 s silent wait followed by 8 clicks over 4
		// s.
		int beatCount = measureBeats * 2;
		int preludeBeats = courseData.musicInfo [GlobalDataHandle.SelectedMusicIndex].preludeCount * measureBeats;

		Debug.Log ("beatCount "+beatCount);
		if (beatCount <= 8) {
			for (int i = 0; i < beatCount; i++) {
				if (i < start1Arr.Length) {
					if (start1Arr [i]!=null) {
						start1Arr [i].gameObject.SetActive (true);
					}
				}
			}
		} else {
			// Above 8 beats, one image and one click stand for three beats. Example: 12 beats show
			// 4 images with clicks every 1.5 s.
			for (int i = 0; i < beatCount / 3; i++) {
				if (i < start1Arr.Length) {
					if (start1Arr [i]!=null) {
						start1Arr [i].gameObject.SetActive (true);
					}
				}
			}

		}
		//前奏等待时间
		float preludeWaitTime = (preludeBeats-beatCount) * time;


		yield return new WaitForSeconds(preludeWaitTime);



		if (beatCount <= 8) {
			for (int i = beatCount-1; i >= 0; i--) {
				_midiStreamSynthesizer.NoteOn (3, 65, 100, 115);
				_midiStreamSynthesizer.NoteOff (3, 65);

				if (i < start1Arr.Length) {
					if (start1Arr [i]!=null) {
						start1Arr [i].gameObject.SetActive (false);
					}
				}

				yield return new WaitForSeconds (time);
			}
		} else {
			for (int i = beatCount/3-1; i >= 0; i--) {
				Debug.Log ("xxx");
				_midiStreamSynthesizer.NoteOn (3, 65, 100, 115);
				_midiStreamSynthesizer.NoteOff (3, 65);

				if (i < start1Arr.Length) {
					if (start1Arr [i]!=null) {
						start1Arr [i].gameObject.SetActive (false);
					}
				}

				yield return new WaitForSeconds (time * 3);
			}
		}
		// Measures the whole prelude on the DSP clock rather than summing waits, so Update's
		// timeline lines up with the audio actually played.
		preludeTime = (float)(AudioSettings.dspTime - accompanimentStartTime);
        Debug.Log("preludeTime " + preludeTime);
		pc.Play ();
		btnStart.enabled = true;
		newPlayTag = true; 

        //播放示范
        if (isPlayback)
        {
            // In demonstration mode it waits the clip length minus eight beats, then calls
            // OnBtnPlayback, which leaves the mode because isPlayback is still true.
            float waittime = audioSource.clip.length - time*8;
            yield return new WaitForSeconds(waittime);

            OnBtnPlayback();
            yield break;
        }

        //伴奏和节拍器
        if (isMetro)
        {
            gain = 1;
        }else
        {
            gain = 0;
        }

        Sprite sp = Resources.Load<Sprite>("Texture/ScorePratice/V2/暂停-滑动");
        btnStart.GetComponent<Image>().sprite = sp;

	}

	void OnBtnBack(){
		Application.LoadLevel ("CourseInfoScene");
	}

	void OnBtnAgain(){
		endInfoObj.SetActive (false);
		btnStart.enabled = true;
		btnPlayback.gameObject.SetActive(courseData.musicPractice.accompaniment);
	}
		
	/// <summary>
	/// Callback from PlayControl for each note event: cursorTrigger moves the display, lastTrigger
	/// closes a note and counts it, and endOfScore finishes the run.
	/// </summary>
	private void NoteInfoListener(NoteObject psItem, InputCheckInfo info){

		if (info.cursorTrigger) {
			SetupScoreDisplay(psItem.dbNote.number);
		}

		if (info.lastTrigger) {
			ClearNoteStatusForNextSegment (psItem);
			// Only input notes that are not rests are scored; _toneFault decides whether a note
			// counts as an error or as correct.
			if (psItem.isInputType && !psItem.isRest) {
				if (psItem._toneFault) {
					errorCount++;
				} else {
					rightCount++;
				}
			}
		}

		if (info.endOfScore) {
			SetupScoreDisplay(psItem.dbNote.number, true);
			Debug.Log("End");
            isScoreFinished = true;

            // In practice mode, if the accompaniment is audible and still playing, the end screen
            // waits for the audio to finish; otherwise it is shown at once.
            if(!isPlayback)
            {
                if (this.audioSource.isPlaying)
                {
                    if (this.isAccompaniment)
                    {
                        StartCoroutine(WaitForAudioComplete());
                    }
                    else
                    {
                        EndOfPlayProc();
                        isPlaying = false;
                    }
                    
                }else
                {
                    EndOfPlayProc();
                    isPlaying = false;
                }
            }
        }
    }

	/// <summary>
	/// When the next note belongs to an earlier measure index (the score jumps back), every
	/// following note's mark is reset to its normal color so the repeated section starts clean.
	/// </summary>
	private void ClearNoteStatusForNextSegment(NoteObject psItem){
		if (psItem.isLastNote) {
			return;
		}
		if (psItem.next != null) {			
			if (psItem.next.idxMeasure == psItem.idxMeasure) {
				return;
			} else if (psItem.next.idxMeasure < psItem.idxMeasure) {
				Debug.Log ("清理音符标记");
				NoteObject tmpNote = psItem.next;
				do {
					if (tmpNote.mark != null) {
						tmpNote.mark.SetNormalColor ();
					}
					tmpNote = tmpNote.next;
				} while(tmpNote != null);
			}
		}
	}

	/// <summary>
	/// The 240 offset is applied to both scrollRT and the object named "scrollContent".
	/// </summary>
	private void SetScrollPosY(float y){
		Vector3 pos = scrollRT.localPosition;
        pos.y = y + 240;
        scrollRT.localPosition = pos;

        GameObject.Find("scrollContent").transform.localPosition = pos;
	}

    IEnumerator WaitForAudioComplete()
    {
        if (isPlayback)
        {
            yield break;
        }


        while (audioSource.isPlaying)
        {
            yield return new WaitForSeconds(0.1f);
        }
       EndOfPlayProc();
    }

    /// <summary>
    /// Ends a practice run: stops audio, restores the buttons and shows the end panel with a
    /// message chosen from the counts.
    /// </summary>
    void EndOfPlayProc()
    {
        audioSource.Stop();

        isPlaying = false;
        isPause = false;

        Sprite sp = Resources.Load<Sprite>("Texture/ScorePratice/V2/开始-滑动");
        btnStart.GetComponent<Image>().sprite = sp;

        sp = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止-关闭");
        btnStop.GetComponent<Image>().sprite = sp;

        btnStop.enabled = false;

        btnPlayback.gameObject.SetActive(courseData.musicPractice.accompaniment);

        endInfoObj.SetActive(true);

        var tex = GameObject.Find("info").GetComponent<Text>();

        // Zero errors picks the first message; otherwise more right than wrong picks the second,
        // else the third. Example: 10 right and 3 wrong gives the second.
        if (errorCount==0)
        {
            tex.text = "哇 ！你好棒！\n全部都弹对了！";
        }else if (rightCount > errorCount)
        {
            tex.text = "你真棒！";
        }else{
            tex.text = "请继续努力哦！";
        }

		isScoreFinished = false;
		newPlayTag = false;

    }

	void Update(){
        if (this.audioSource.isPlaying)
        {
            SetPercentage(this.audioSource.time);
        }
	
        // Timeline in ms is the DSP time since accompaniment start minus the prelude, less 150.
        // Example: 2.4 s past the prelude gives 2250.
        if(newPlayTag && !isPause)
        {
//            轨道时间
            float time = (float)(AudioSettings.dspTime - accompanimentStartTime - preludeTime);
			pc.TimeLine = (int)(time * 1000) - 150;
			// A click plays when the timeline plus 150 reaches beatPoint, which then moves ahead
			// one beat (500 ms at speed 120). It stops once beatPoint passes the PlayControl total
			// time.
			if (metorTime > beatPoint && !isPause && !isWait && !isScoreFinished && (pc.TimeLine+150)>=beatPoint) {
				_midiStreamSynthesizer.NoteOn (3, 65, 100, 115);
				_midiStreamSynthesizer.NoteOff (3, 65);
				beatPoint += 60000 / speed;
			}

        }
	}

	/// <summary>
	/// Runs on the audio thread. It scales the accompaniment samples by 5 and adds synthesizer
	/// samples times gain, so gain 0 in accompaniment mode silences metronome and count-in clicks.
	/// </summary>
	void OnAudioFilterRead(float[] data, int channels)
	{
		if (_midiStreamSynthesizer==null) {
			return;
		}
		_midiStreamSynthesizer.GetNext(sampleBuffer);

		for (int i = 0; i < data.Length; ++i)
		{
			data[i] = data[i]*5 + sampleBuffer[i]*gain;
		}
	}

	/// <summary>
	/// Loads one page image into a new instance of the score page prefab under ImagePanl, starting
	/// hidden; SetupScoreDisplay shows the current page.
	/// </summary>
	private void LoadImage(string path)
	{
        WWW www = new WWW("file://" + path);
        while (!www.isDone)
        {
        }

		GameObject go = Resources.Load ("Prefab/PlayControl/imgScorePng") as GameObject;
		go = Instantiate (go);
		var rawimg = go.GetComponent<RawImage>();
		rawimg.texture = www.texture;// 设置图片
		rawimg.gameObject.SetActive (false);
		go.transform.SetParent (ImagePanl.transform);
		pngPageList.Add (rawimg);

		if (pngPageList.Count>1) {
			rawimg.gameObject.SetActive (false);
		}
        www.Dispose();
	}

	/// <summary>
	/// Fill is elapsed seconds over the clip length. Example: 30 s into a 120 s clip fills a
	/// quarter.
	/// </summary>
	private void SetPercentage(float progress)
	{
       sliderPlayImg.fillAmount = progress / sliderPlayMaxValue;
	}
}
