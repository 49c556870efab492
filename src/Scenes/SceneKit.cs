using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Scenes
{
    /// <summary>
    /// What every scene is made of, as the editor would place it: objects with a RectTransform in
    /// screen pixels (1080 x 1920, origin bottom left), blank art, and the objects that start the app.
    /// </summary>
    public static class SceneKit
    {
        public static GameObject Obj(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 100)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform rt = (RectTransform)go.transform;
            rt.sizeDelta = new Vector2(w, h);
            if (parent != null) rt.SetParent(parent, false);
            rt.localPosition = new Vector3(x, y, 0);
            return go;
        }

        public static T Add<T>(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 100) where T : Component
        {
            return Obj(name, parent, x, y, w, h).AddComponent<T>();
        }

        static GameObject holder;

        /// <summary>
        /// A prefab whose clones wake at once, as Unity's do: an active object kept under an inactive
        /// holder, so the template itself never wakes.
        /// </summary>
        public static GameObject Template(string name, float w = 100, float h = 100)
        {
            if (holder == null) {
                holder = new GameObject("Prefabs");
                holder.SetActive(false);
            }
            return Obj(name, holder.transform, 0, 0, w, h);
        }

        public static Text Label(string name, Transform parent, string text = "", float x = 0, float y = 0)
        {
            Text t = Add<Text>(name, parent, x, y, 300, 60);
            t.text = text;
            return t;
        }

        public static TMP_Text TmpLabel(string name, Transform parent, string text = "", float x = 0, float y = 0)
        {
            TMP_Text t = Add<TextMeshProUGUI>(name, parent, x, y, 300, 60);
            t.text = text;
            return t;
        }

        public static Image Img(string name, Transform parent, float x = 0, float y = 0, float w = 100, float h = 100)
        {
            return Add<Image>(name, parent, x, y, w, h);
        }

        public static Button Btn(string name, Transform parent, UnityAction onClick, float x = 0, float y = 0)
        {
            Image img = Img(name, parent, x, y, 200, 80);
            Button b = img.gameObject.AddComponent<Button>();
            b.targetGraphic = img;
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }

        public static Slider Slide(string name, Transform parent, UnityAction<float> onChange)
        {
            Slider s = Add<Slider>(name, parent, 0, 0, 400, 40);
            s.onValueChanged.AddListener(onChange);
            return s;
        }

        /// <summary>An AudioSource with a blank clip; music loops.</summary>
        public static AudioSource Sound(string name, Transform parent)
        {
            AudioSource a = Obj(name, parent).AddComponent<AudioSource>();
            a.clip = new AudioClip();
            a.loop = name.ToLower().Contains("music");
            return a;
        }

        /// <summary>The root canvas of a scene, with the camera that looks at it.</summary>
        public static Transform Canvas(string name = "Canvas")
        {
            if (name == "Canvas") {
                GameObject cam = new GameObject("Main Camera");
                cam.transform.position = new Vector3(0, 0, -10);
                cam.AddComponent<Camera>();
            }
            GameObject canvas = Obj(name, null, Screen.width / 2f, Screen.height / 2f, Screen.width, Screen.height);
            canvas.AddComponent<Canvas>();
            return canvas.transform;
        }

        /// <summary>
        /// The objects that start the app and persist across scenes (each keeps the first copy):
        /// the singleton manager with Firebase's start, its popup canvas and transition view, the
        /// signal context and the tournament delegate.
        /// </summary>
        public static void Persistent()
        {
            SingletonManager sm = new GameObject("SingletonManager").AddComponent<SingletonManager>();
            sm.gameObject.AddComponent<FirebaseInit>();
            Transform popups = Canvas("PopupCanvas");
            sm.popupCanvas = popups.GetComponent<Canvas>();
            GameObject tv = Template("TransitionView", Screen.width, Screen.height);
            TransitionView view = tv.AddComponent<TransitionView>();
            view.canvasGroup = tv.AddComponent<CanvasGroup>();
            view.images = new[] { Img("Fill", tv.transform, 0, 0, Screen.width, Screen.height) };
            sm.transitionViewPerfab = view;
            new GameObject("GlobalContext").AddComponent<GlobalContext>().gameObject.AddComponent<SharedSignalsInitializer>();
            new GameObject("SkillzDelegate").AddComponent<TetherSkillzDelegateCommon>();
        }

        /// <summary>The audio settings panel with the controls it redraws, and a Button to open it.</summary>
        public static AudioPanel Audio(Transform parent, AudioModel music)
        {
            AudioPanel p = Add<AudioPanel>("AudioPanel", parent, 0, 0, 800, 600);
            Transform t = p.transform;
            p.musicAudioModel = music;
            p.panelWindow = Obj("AudioWindow", t, 0, 0, 800, 600);
            Transform w = p.panelWindow.transform;
            p.audioToggleBtn = Btn("ToggleSound", w, p.toggleAudio, -200, 200);
            p.musicToggleBtn = Btn("ToggleMusic", w, p.toggleMusic, -200, 0);
            p.hapticToggleBtn = Btn("ToggleHaptic", w, p.toggleHaptic, -200, -200);
            p.audioOnImage = Img("SoundOn", w);
            p.audioOffImage = Img("SoundOff", w);
            p.musicOnImage = Img("MusicOn", w);
            p.musicOffImage = Img("MusicOff", w);
            p.hapticOn = Obj("HapticOn", w);
            p.hapticOff = Obj("HapticOff", w);
            p.hapticLabel = Label("HapticLabel", w);
            p.audioSlider = Slide("SoundVolume", w, p.setVolumeAudio);
            p.audioSliderFill = Img("SoundFill", p.audioSlider.transform);
            p.audioSliderBG = Img("SoundBG", p.audioSlider.transform);
            p.musicSlider = Slide("MusicVolume", w, p.setVolumeMusic);
            p.musicSliderFill = Img("MusicFill", p.musicSlider.transform);
            p.musicSliderBG = Img("MusicBG", p.musicSlider.transform);
            p.panelToggleBtn = Btn("Audio", parent, p.show, 450, 850);
            Btn("CloseAudio", w, p.hide, 300, 250);
            return p;
        }
    }
}
