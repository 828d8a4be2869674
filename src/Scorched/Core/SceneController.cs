using System;
using System.Collections.Generic;
using UnityEngine;
using Scorched.Scenes;
using Scorched.UI;



namespace Scorched.Core
{
    /// <summary>
    /// All scene controllers must implement this interface.
    /// </summary>
    public abstract class SceneController : MonoBehaviour
    {
        /// <summary>
        /// Holds the last scene controller to wake; set in Awake and replaced on each scene load.
        /// </summary>
        private static SceneController instance = null;
        private static Action loadedNotification = null;
        /// <summary>
        /// Stays true unless the first scene to wake is Title or Splash, which marks a normal start
        /// rather than a scene opened directly in the editor.
        /// </summary>
        private static bool selfInitNeed = true;

        #region Screen management initialisation

        // For generating unique ID for nested screens
        private static int uidCore = 1;

        // Forms instantiated and attached to the scene.
        private List<Form> forms;

        /// <summary>
        /// Gets the next uid for core use.
        /// </summary>
        public static int GetNextUid { get { return uidCore++; } }
        #endregion


        #region ------------------------ ABSTARCT METHODS -------------------------
        /// <summary>
        /// Called when the scene is initialised.
        /// </summary>
        public abstract void InitScene();

        /// <summary>
        /// Called to self initilaise the scene when started from editor.
        /// </summary>
        public abstract void SelfInitScene();

        /// <summary>
        /// Called when the scene is started.
        /// </summary>
        public abstract void StartScene();

        /// <summary>
        /// It calls when the game wakes up from suspended state.
        /// </summary>
        public abstract void RefreshScene();
        #endregion ------------------------ ABSTARCT METHODS -------------------------


        #region ------------------------ PUBLIC METHODS -------------------------

        /// <summary>
        /// Retreives the currently active scene.
        /// </summary>
        /// <typeparam name="T">Type of the returned instance.</typeparam>
        /// <returns>The active scene.</returns>
        public static T Instance<T>()
        {
            return (T)(object)instance;
        }

        public static SceneController Base { get { return instance; } }
        #endregion ------------------------ PUBLIC METHODS -------------------------


        /// <summary>
        /// The static constructor hooks sceneLoaded once for the whole application, not once per
        /// controller.
        /// </summary>
        static SceneController()
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (arg0, arg1) => { SceneLoaded(); };
        }

        #region ------------------------- UNITY ACTIONS ---------------------------

        /// <summary>
        /// Together with the inheriting derived class establishes a singleton, sets the current scene and notifies LocalData.
        /// <para><b>WARNING!</b> SceneController derives indirectly from MonoBehaviour. Due to this, Awake and Start are controlled by Unity.</para>
        /// <para>You shouldn't call them directly. Use InitScene instead. InitScene is called from Awake.</para>
        /// <para>This method also initializes forms. Make sure that if you override InitScene, Form initialization occurs or else none of the Forms will work.</para>
        /// </summary>
        void Awake()
        {
            // Must run before Start reads selfInitNeed, so a normal start never takes the
            // self-init path.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Title" || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Splash")
                selfInitNeed = false;

            instance = this;
            // Forms register in their own Start, so the list must exist before then; InitScene
            // comes after so it can use forms.
            InitFormManager();
            InitScene();
        }

        /// <summary>
        /// Self inits if started from the editor.
        /// </summary>
        void Start()
        {
            if (!selfInitNeed)
                return;

            // Reached only in the first scene when it is not Title or Splash; that scene then
            // starts itself here, and every later scene is started from SceneLoaded.
            Debug.LogWarning("Self initialised scene - make sure everything is OK!");

            SelfInitScene();
            selfInitNeed = false;
            StartScene();
        }
        #endregion ------------------------- UNITY ACTIONS ---------------------------

        #region ------------------------ PUBLIC METHODS -------------------------
        /// <summary>
        /// Retreives the currently active scene.
        /// </summary>
        public Scene GetActiveScene()
        {
            // Throws if the Unity scene name is not exactly a Scene enum member.
            return (Scene)Enum.Parse(typeof(Scene), UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Loads the next scene.
        /// </summary>
        /// <param name="scene">Scene that must be loaded.</param>
        /// <param name="loaded">Callback when loaded.</param>
        public void LoadScene(Scene scene, Action loaded = null)
        {
            // Only one callback is held; a second LoadScene before the load finishes replaces the
            // first.
            loadedNotification = loaded;            
            UnityEngine.SceneManagement.SceneManager.LoadScene(scene.ToString());
        }

        /// <summary>
        /// Called when scene has been finished loaded
        /// </summary>
        public static void SceneLoaded()
        {
            // Uses the new scene's controller, since its Awake has already set instance before
            // sceneLoaded is raised.
            if(!selfInitNeed)
                instance.StartScene();
            if (loadedNotification != null)
                loadedNotification();
        }

        /// <summary>
        /// Refreshes the scene.
        /// </summary>
        void Refresh()
        {
            RefreshScene();
        }

        #endregion ------------------------ PUBLIC METHODS -------------------------

        #region ------------------------ PROTECTED HELPERS -------------------------

		/// <summary>
		/// It checks if the pointer is within the device screen.
		/// </summary>
		/// <returns>True if yes, no otherwise.</returns>
		protected bool IsMouseInView()
		{
            Rect rect = new Rect(0, 0, Screen.width, Screen.height);
			return rect.Contains (Input.mousePosition);
		}

		/// <summary>
		/// Gets the specific component of a game object by its name searching the whole scene.
		/// </summary>
		/// <returns>The gosomponent.</returns>
		/// <param name="goName">Go name.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static T GetGOComponent<T>(string goName)
		{
			GameObject go = GameObject.Find (goName);

			if (go == null) 
			{
				Debug.LogError ("Game object cannot be found: " + goName);
				return default(T);
			}

			T comp = go.GetComponent<T> ();

			// For value types the default value counts as not found as well.
			if (EqualityComparer<T>.Default.Equals(comp, default(T))) 
			{
				Debug.LogError ("Component cannot be found: "+goName);
				return default(T);
			}

			return comp;
		}

		/// <summary>
		/// Raycasts the object.
		/// </summary>
		/// <returns>The rycast.</returns>
		/// <param name="pointerPosition">Pointer position.</param>
		protected RaycastHit2D RaycastForCollider(Vector3 pointerPosition, params string[] tag)
		{
			Vector2 clickPos = Camera.main.ScreenToWorldPoint(pointerPosition);
			// A zero-direction ray only hits colliders at the point itself, so this works as a
			// point test.
			RaycastHit2D hit = Physics2D.Raycast(clickPos, Vector2.zero);

			// Found an object?
			if(hit.collider != null)
			{
				// Tags needed for detection?
				if (tag != null && tag.Length > 0)
				{
					// If the hit object has the right tag, then return with it.
					if(Array.IndexOf(tag, hit.transform.tag) != -1)
					{
						return hit;
					}
				}
				else
				{
					// No Tags are required, so returns with the first object found.
					return hit;
				}
			}

			// Returns a default hit with a null collider when nothing matches, so callers check
			// the collider.
			return new RaycastHit2D();
		}

		/// <summary>
		/// Unlike RaycastForCollider, this looks through every overlapping collider for the first
		/// one with a matching tag.
		/// </summary>
		protected RaycastHit2D RaycastForAllCollider(Vector3 pointerPosition, params string[] tag)
		{
			Vector2 clickPos = Camera.main.ScreenToWorldPoint(pointerPosition);
			RaycastHit2D[] hits = Physics2D.RaycastAll(clickPos, Vector2.zero);

			if(hits.Length > 0)
			{
				foreach(RaycastHit2D hit in hits)
				{
					// Found an object?
					if(hit.collider != null)
					{
						// Tags needed for detection?
						if (tag != null && tag.Length > 0)
						{
							// If the hit object has the right tag, then return with it.
							if(Array.IndexOf(tag, hit.transform.tag) != -1)
							{
								return hit;
							}
						}
						else
						{
							// No Tags are required, so returns with the first object found.
							return hit;
						}
					}
				}
			}

			return new RaycastHit2D();
		}
		#endregion ------------------------ PROTECTED HELPERS -------------------------

		#region ------------------------ FORM MANAGER -------------------------
		private Form active = null;

		/// <summary>
		/// Initialises the form manager.
		/// </summary>
		private void InitFormManager()
		{
			forms = new List<Form>();
			active = null;
		}

        /// <summary>
        /// Retreives true if any form is active (opened) on the scene.
        /// </summary>
        public bool IsAnyFormActive { get { return active != null; } }

		/// <summary>
		/// Forms instiated and attached to the current scene are self register to the form manager.
		/// </summary>
		/// <param name="form">Form to register.</param>
		public void SubscribeForm(Form form)
		{
			if(!forms.Contains(form))
				forms.Add(form);
		}

		/// <summary>
		/// When a form is opened, it notifies the form manager (SceneController derived instance) who
		/// is the active form. Hides all other forms, if one is active. One screen should be active at a time.
		/// Exception if one screens opens another one.
		/// </summary>
		/// <param name="form">Screen that wants to open.</param>
		public void OnOpen(Form form)
		{
			// A null form closes every form on screen; a form that is given stays open and the
			// others are called out.
			if (form != null)
				active = form;
			
			for(int i = 0; i < forms.Count; i++)
			{
				if (form == null || forms[i] != active)
				{
					if(forms[i].FormIsOnScreen)
						forms[i].CallOut(true);
				}
			}
		}

		/// <summary>
		/// When the form closes, notifies the scene controller (form manager).
		/// </summary>
		/// <param name="form">Form that is being closed.s</param>
		public void OnClose(Form form)
		{
			// Only closing the active form clears it and brings back hidden modal forms.
			if (form == active)
			{
				active = null;
                PutModalBack();
			}
		}

        /// <summary>
        /// Checks if any form is open. If yes, close it.
        /// </summary>
        public void CloseAllForm()
        {
            // An active modal form blocks closing everything.
            if (active != null && active.Modal)
                return;

            OnOpen(null);
            // Undoes the pause that AbortForm sets with timeScale 0.
            Time.timeScale = 1.0f;
            PutModalBack();
        }

        private void PutModalBack()
        {
             for (int i = 0; i < forms.Count; i++)
            {
                // Modal forms pushed aside by another form are called back once the screen is
                // free.
                if(forms[i].Modal && !forms[i].FormIsOnScreen)
                    forms[i].CallBack();
            }
        }
		#endregion ------------------------ FORM MANAGER -------------------------
    } // classs SceneController.
} // namespace Scorched.Core.---------------------------------------------------
