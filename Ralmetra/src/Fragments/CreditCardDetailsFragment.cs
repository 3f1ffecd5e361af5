/*
 * Collects a cardholder's first name, surname, card number, CVV and expiry month and year in a
 * form, then passes them with two packet ids to CreditCardActivity, started for a result.
 * OnActivityCreated reads the packet ids from Arguments, loads the month names, attaches the
 * button and spinner handlers and fills both spinners. The two spinner handlers keep _month and
 * _year in step: picking a year can move the month selection, and the month handler then updates
 * _month. A success result from CreditCardActivity finishes the host activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Util;
using Ralmetra.Activities;
using Ralmetra.Extensions;
using ImageButton = global::Android.Widget.ImageButton;
using View = global::Android.Views.View;

namespace Ralmetra.Fragments
{
	public class CreditCardDetailsFragment : BaseFragment
	{
		public const string Tag = "CreditCardDetailsFragment";

		/// <summary>
		/// Number of entries in the expiry-year spinner.
		/// </summary>
		protected const int YearsOnList = 20;
		/// <summary>
		/// Matched in OnActivityResult to recognise the result of the activity started in
		/// NextButtonClick.
		/// </summary>
		protected const int CreditCardRequestCode = 11;
		/// <summary>
		/// Both keys are used to read this fragment's Arguments and to pass the same values on in
		/// the intent.
		/// </summary>
		public const string PacketPeriodIdExtra = "packet_period_id";
		public const string PacketTrialIdExtra = "packet_trial_id";

		protected long _packetTrialId;
		protected long _packetPeriodId;
		protected string[] _monthsArray;
		/// <summary>
		/// Changed only by the ItemSelected handlers; _month is 1-based and starts at January.
		/// </summary>
		protected int _year = -1;
		protected int _month = 1;

		protected ImageButton _nextButton;
		protected EditText _firstName;
		protected EditText _surname;
		protected EditText _cardNumber;
		protected EditText _cvv;
		protected Spinner _expMonth;
		protected Spinner _expYear;
		/// <summary>
		/// Each property looks up its view through ViewExtensions.FindById with a backing field,
		/// using the fragment's View, which exists only after OnCreateView has returned it.
		/// </summary>
		protected ImageButton NextButton
		{
			get { return Extensions.ViewExtensions.FindById (View, Resource.Id.nextButton, ref _nextButton); }
		}
		protected EditText FirstName
		{
			get { return Extensions.ViewExtensions.FindById (View, Resource.Id.firstName, ref _firstName); }
		}
		protected EditText Surname
		{
			get { return Extensions.ViewExtensions.FindById (View, Resource.Id.surname, ref _surname); }
		}
		protected EditText CardNumber
		{
			get { return Extensions.ViewExtensions.FindById (View, Resource.Id.cardNumber, ref _cardNumber); }
		}
		protected EditText CVV
		{
			get { return Extensions.ViewExtensions.FindById (View, Resource.Id.cvv, ref _cvv); }
		}
		protected Spinner ExpMonth
		{
			get { return Extensions.ViewExtensions.FindById (View, Resource.Id.expMonth, ref _expMonth); }
		}
		protected Spinner ExpYear
		{
			get { return Extensions.ViewExtensions.FindById (View, Resource.Id.expYear, ref _expYear); }
		}
		
		public CreditCardDetailsFragment ()
		{
		}

		public CreditCardDetailsFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer)
			: base (javaReference, transfer) 
		{
		}
		
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The inflated layout is not attached to the container here; the fragment manager adds
			// the returned view.
			return inflater.Inflate (Resource.Layout.CreditCardDetailsLayout, container, false);
		}

		public override void OnActivityCreated (Bundle p0)
		{
			base.OnActivityCreated (p0);

			// -1 means the argument was not supplied.
			_packetPeriodId = Arguments.GetLong(PacketPeriodIdExtra, -1);
			_packetTrialId = Arguments.GetLong(PacketTrialIdExtra, -1);

			_monthsArray = Resources.GetStringArray (Resource.Array.months);
			
			NextButton.Click += new EventHandler (NextButtonClick);
			ExpYear.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs> (ExpYear_ItemSelected);
			ExpMonth.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs> (ExpMonth_ItemSelected);
			
			var monthAdapter = new global::Android.Widget.ArrayAdapter (Activity, global::Android.Resource.Layout.SimpleSpinnerItem, _monthsArray);
			monthAdapter.SetDropDownViewResource (global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
			ExpMonth.Adapter = monthAdapter;
			
			// Lists 20 years starting with the current one; for example, in 2024 the spinner
			// offers 2024 to 2043.
			var years = new string[YearsOnList];
			
			var now = DateTime.Now.Year;
			
			for (int i = 0; i < YearsOnList; ++i)
			{
				years[i] = (now + i).ToString ();
			}
			
			var yearAdapter = new global::Android.Widget.ArrayAdapter (Activity, global::Android.Resource.Layout.SimpleSpinnerItem, years);
			yearAdapter.SetDropDownViewResource (global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
			ExpYear.Adapter = yearAdapter;
		}

		public override void OnActivityResult (int requestCode, int resultCode, Intent data)
		{
			if (requestCode == CreditCardRequestCode && resultCode == (int) Result.Ok)
			{
				// Closes the whole activity only when the card activity reports success; other
				// results leave the form open.
				Activity.Finish ();
			}
		}

		private void ExpMonth_ItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// The adapter is built from _monthsArray, so the index found matches the position; for
			// example, position 2 gives _month 3.
			var monthStr = (string) ((global::Android.Widget.ArrayAdapter) ExpMonth.Adapter).GetItem (e.Position);
			// Gives a 1-based month number (January is 1) from the position in the months
			// resource.
			_month = Array.IndexOf (_monthsArray, monthStr) + 1;
		}
		
		private void ExpYear_ItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			var yearStr = (string) ((global::Android.Widget.ArrayAdapter) ExpYear.Adapter).GetItem (e.Position);
			// The strings come from the years array built in OnActivityCreated, so they always
			// parse as whole numbers.
			_year = Int32.Parse (yearStr);

			// When the current year is picked, a month earlier than the current month is moved
			// forward to it, so the expiry date is not in the past.
			var selMonth = _month - 1;
			if (_year == DateTime.Now.Year)
			{
				// For example, in November (month 11) with March selected, selMonth is Max(10, 2)
				// = 10, so the spinner moves to November and _month becomes 11.
				selMonth = Math.Max (DateTime.Now.Month - 1, selMonth);
			}

			// Passing false as the animate argument; the ExpMonth handler then updates _month.
			ExpMonth.SetSelection (selMonth, false);
		}
		
		private void NextButtonClick (object sender, EventArgs e)
		{
			// The checks run in order and stop at the first failure, so only one toast is shown
			// per click.
			if (string.IsNullOrWhiteSpace (FirstName.Text))
			{
				Toast.MakeText (Activity, Resource.String.EmptyFirstName, ToastLength.Short).Show ();
				return;
			}
			
			if (string.IsNullOrWhiteSpace (Surname.Text))
			{
				Toast.MakeText (Activity, Resource.String.EmptySurname, ToastLength.Short).Show ();
				return;
			}
			
			if (string.IsNullOrWhiteSpace (CardNumber.Text))
			{
				Toast.MakeText (Activity, Resource.String.EmptyCardNumber, ToastLength.Short).Show ();
				return;
			}
			
			// Checks only the length, with 13 characters as the minimum; the content is not
			// checked.
			if (CardNumber.Text.Length < 13)
			{
				Toast.MakeText (Activity, Resource.String.IncorrectCardNumber, ToastLength.Short).Show ();
				return;
			}
			
			// An empty CVV fails here too, since its length is 0.
			if (CVV.Text.Length < 3)
			{
				Toast.MakeText (Activity, Resource.String.IncorrectSecurityCode, ToastLength.Short).Show ();
				return;
			}
			
			var intent = new Intent (Activity, typeof(CreditCardActivity));
			intent.PutExtra ("credit_card_cvv", CVV.Text);
			intent.PutExtra ("credit_card_exp_month", _month);
			// Stays -1 if no year selection event has fired yet.
			intent.PutExtra ("credit_card_exp_year", _year);
			intent.PutExtra ("credit_card_number", CardNumber.Text);
			// First name and surname are joined with one space and are not trimmed.
			intent.PutExtra ("credit_card_owner", string.Format ("{0} {1}", FirstName.Text, Surname.Text));
			intent.PutExtra (PacketPeriodIdExtra, _packetPeriodId);
			intent.PutExtra (PacketTrialIdExtra, _packetTrialId);
			
			// Started from the fragment, so the result comes back to this fragment's
			// OnActivityResult with request code 11.
			StartActivityForResult (intent, CreditCardRequestCode);
		}
	}
}
