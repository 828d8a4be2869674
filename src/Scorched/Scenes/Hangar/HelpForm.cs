using UnityEngine;
using UnityEngine.UI;
using Scorched.Audio;
using Scorched.Core;
using Scorched.UI;

namespace Scorched.Scenes.Hangar
{
	public class HelpForm : Form
	{
		public Text Title;				// Title of help form
		public Text Description;		// Description of help form
		public Text Costs;				// Caution of help form

		public void Show(string title, string description, string costs)
		{
			Title.text		= title;
			Description.text= description;
			Costs.text = costs;
			CallIn();
		}
	}
}
