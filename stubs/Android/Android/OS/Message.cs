// Stand-in for Mono.Android's Android.OS.Message: a message for a Handler (two int arguments and a data bundle) that a Bundle can carry.
namespace Android.OS
{
	public sealed class Message : Java.Lang.Object, IParcelable
	{
		Bundle _data;

		public Handler Target { get; set; }

		public int What { get; set; }

		public int Arg1 { get; set; }

		public int Arg2 { get; set; }

		public Bundle Data
		{
			get => _data ??= new Bundle();
			set => _data = value;
		}

		/// <summary>A copy of <paramref name="orig"/> (its target, values and a copy of its data).</summary>
		public static Message Obtain(Message orig) => new Message
		{
			Target = orig.Target,
			What = orig.What,
			Arg1 = orig.Arg1,
			Arg2 = orig.Arg2,
			_data = orig._data == null ? null : new Bundle(orig._data),
		};

		public void SendToTarget() => Target.SendMessage(this);
	}
}
