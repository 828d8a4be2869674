/*
 * Links a caller to the AudioPlayer playing its sound; once the player takes a newer handle,
 * IsExpired turns true.
 */
namespace Scorched.Audio
{
	public class SoundHandle
	{
		public AudioPlayer Player { get; set; }

		public SoundHandle(AudioPlayer player)
		{
			this.Player = player;
			if (this.Player != null)
			{
				this.Player.Handle = this;
			}
		}
		
		public bool IsExpired
		{
			get  {  return this.Player == null;  }
		}

		public static SoundHandle CreateVoid()
		{
			return new SoundHandle(null);
		}

		public void Expire()
		{
			this.Player = null;
		}
	}
}
