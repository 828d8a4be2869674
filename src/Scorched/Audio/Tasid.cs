namespace Scorched.Audio
{
	/// <summary>
	/// Handle to a sound on a pooled player. It expires once that player starts another sound, so a
	/// stale handle cannot reach a different sound.
	/// </summary>
	public class Tasid
	{
		public AudioPlayer Player { get; set; }

		public Tasid(AudioPlayer player)
		{
			this.Player = player;
			if (this.Player != null)
			{
				this.Player.Tasid = this;
			}
		}
		
		public bool IsExpired
		{
			get  {  return this.Player == null;  }
		}

		public static Tasid CreateVoid()
		{
			return new Tasid(null);
		}

		public void Expire()
		{
			this.Player = null;
		}
	}
}
