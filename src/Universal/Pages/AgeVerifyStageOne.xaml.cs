/*
 * Collects a customer's name, last four SSN digits, address, phone, birth date and email on a page
 * bound to AgeVerifyVM, checks them locally, and then runs up to two remote age checks before
 * moving on. HandleSubmit first calls ValidateSubmitRequest, which returns newline-joined error
 * messages plus the parsed year, month and day. Only when no message comes back does it run
 * DoCYROTORVerify (when CYROTORStatus is "0") and then, unless that failed, branch on
 * TalrizoStatus. DoTalrizoVerify reuses a stored record whose status is above zero; otherwise it
 * calls InstantVerifyAlternate and may fall back to DoTalrizoAlternateVerify, which sends the SSN
 * digits through InstantVerifySsn4. Each verify method returns a (verified, errorType) pair;
 * HandleSubmit shows the verification message when errorType is "Verification" and the generic
 * submission message otherwise.
 */
namespace Universal.Pages;

using System.Text;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;

public partial class AgeVerifyStageOne : ContentPage
{
	/// <summary>
	/// Supplies every form value that is validated and sent, and the destination used once all
	/// checks pass; it is also handed on to the next page.
	/// </summary>
	private AgeVerifyVM VM;
	/// <summary>
	/// Captured once from the shell when the page is built, so a later sign-in or sign-out is not
	/// reflected here; its card and customer ids are read only when StaticUtilities.UserSignedIn is
	/// true, while CardNumber is read unconditionally in DoCYROTORVerify.
	/// </summary>
	CardMemberUser Profile;
	private bool ageVerified;
	/// <summary>
	/// Evaluates to null when the current shell is not an AppShell, and every use below
	/// dereferences it directly.
	/// </summary>
	private AppShell _currentShell => Shell.Current as AppShell;
	/// <summary>
	/// Chooses the post-validation path in HandleSubmit: 0 runs DoTalrizoVerify, 1 opens
	/// TalrizoCertify, 2 opens TalrizoIdentityQuiz, and any other value finishes verification and
	/// navigates to the destination.
	/// </summary>
	int TalrizoStatus;
	/// <summary>
	/// Compared as a string; only the exact value "0" makes HandleSubmit run DoCYROTORVerify before
	/// the TalrizoStatus branch.
	/// </summary>
	string CYROTORStatus;
	/// <summary>
	/// Reads the profile through _currentShell before InitializeComponent, so the page can only be
	/// built while Shell.Current is an AppShell with a CardMemberUser.
	/// </summary>
	public AgeVerifyStageOne(AgeVerifyVM vm, int talrizoStatus, string cyrotorStatus)
	{
		Profile = _currentShell.CardMemberUser;
		TalrizoStatus = talrizoStatus;
		CYROTORStatus = cyrotorStatus;
		InitializeComponent();
		BindingContext = VM = vm;
	}

	/// <summary>
	/// Leaves this page through the shared age-verification route rather than popping the
	/// navigation stack.
	/// </summary>
	private void HandleCancel(object sender, EventArgs e)
	{
		StaticUtilities.GoToAgeVerification();
	}

	protected override bool OnBackButtonPressed()
	{
		HandleCancel(null, null);
		// Returning true marks the hardware back press as handled, so the default back navigation
		// does not also run on top of HandleCancel.
		return true;
	}

	/// <summary>
	/// Delegates entirely to the view model, so it does not clear error labels or re-enable the
	/// submit button.
	/// </summary>
	private void HandleClear(object sender, EventArgs e)
	{
		VM.ClearFields();
	}

	/// <summary>
	/// Async void because it is a UI event handler; the awaits here have no ConfigureAwait(false),
	/// so code after each await resumes in the handler's original context even though the callees
	/// continue on other threads.
	/// </summary>
	private async void HandleSubmit(object sender, EventArgs e)
	{
		bool verified = true;
		string errorType = "";
		// Disables the submit button for the whole attempt; it is re-enabled only by ShowErrors,
		// FailedVerification or FailedSubmission, so after a successful path it stays disabled.
		ClearErrors();
		var (validationStringBuilder, year, month, day) = ValidateSubmitRequest();
		// Any message means nothing is sent remotely; year, month and day are only trusted when
		// the builder is empty.
		if (validationStringBuilder.Length > 0)
		{
			lblErrors.Text = validationStringBuilder.ToString();
			ShowErrors();
		}
		else
		{
			// When this block is skipped, verified keeps its initial true, so the TalrizoStatus
			// branch runs as though this check passed.
			if (CYROTORStatus == "0")
			{
				(verified, errorType) = await DoCYROTORVerify(year, month, day);
				if (!verified)
				{
					// Only the exact string "Verification" shows the "unable to verify" text;
					// "Submission", "Exception" or an empty string all show the generic error.
					if (errorType == "Verification")
					{
						FailedVerification();
					}
					else
					{
						FailedSubmission();
					}
				}
			}
			// A CYROTOR failure stops here, so no Talrizo call or navigation happens after that
			// failure message is shown.
			if (verified)
			{
				// Status 0 means no Talrizo result is known yet, so the remote check runs first
				// and the certify page opens only when it succeeds.
				if (TalrizoStatus == 0)
				{
					(verified, errorType) = await DoTalrizoVerify(year, month, day);
					if (verified)
					{
						// Pushing through the main-thread dispatcher keeps navigation on the UI
						// thread; the push is not awaited, so the handler returns before the page
						// appears.
						MainThread.BeginInvokeOnMainThread(() =>
						{
							_currentShell.Navigation.PushAsync(new TalrizoCertify(VM));
						});
					}
					else
					{
						if (errorType == "Verification")
						{
							FailedVerification();
						}
						else
						{
							FailedSubmission();
						}
					}
				}
				else if (TalrizoStatus == 1)
				{
					// Status 1 skips the remote check and opens the certify page directly.
					MainThread.BeginInvokeOnMainThread(() =>
					{
						_currentShell.Navigation.PushAsync(new TalrizoCertify(VM));
					});
				}
				else if (TalrizoStatus == 2)
				{
					// Status 2 sends the user to the identity quiz instead of the certify page.
					MainThread.BeginInvokeOnMainThread(() =>
					{
						_currentShell.Navigation.PushAsync(new TalrizoIdentityQuiz(VM));
					});
				}
				else
				{
					// Any other status counts as already verified: the message is broadcast first,
					// so subscribers see it before the navigation stack is cleared.
					WeakReferenceMessenger.Default.Send(new AgeVerifiedMessage());
					// Clearing the stack before navigating means the verification pages cannot be
					// reached again with the back button.
					_currentShell.ClearNavigationStack();	
					await VM.NavigateAsync(VM.DestinationPage);
				}
			}
		}
	}

	/// <summary>
	/// Called only after lblErrors.Text has been filled; re-enabling the button lets the user
	/// correct the fields and resubmit.
	/// </summary>
	private void ShowErrors()
	{
		btnSubmit.IsEnabled = true;
		lblErrors.IsVisible = true;
	}
	/// <summary>
	/// Also empties lblErrors, but not lblVerifyError, so a remote-failure message from an earlier
	/// attempt stays visible.
	/// </summary>
	private void ClearErrors()
	{
		btnSubmit.IsEnabled = false;
		lblErrors.Text = "";
		lblErrors.IsVisible = false;
	}

	/// <summary>
	/// Returns a builder of newline-separated messages and the parsed birth year, month and day;
	/// the three numbers stay 0 when the birth date is empty, and are only meaningful when the
	/// builder is empty.
	/// </summary>
	private (StringBuilder, int, int, int) ValidateSubmitRequest()
	{
		StringBuilder builder = new StringBuilder();
		int day = 0;
		int month = 0;
		int year = 0;

		// The first check never needs a separator; each later check adds '\n' only when the
		// builder already has text, so messages end up one per line with no leading or trailing
		// newline.
		if (string.IsNullOrEmpty(VM.FirstName))
		{
			builder.Append("First Name is required");
		}
		if (string.IsNullOrEmpty(VM.LastName))
		{
			if (builder.Length > 0)
			{
				builder.Append('\n');
			}
			builder.Append("Last Name is required");
		}
		// Length is checked but not content, so any four characters pass and three or five digits
		// fail with the same "required" text.
		if (string.IsNullOrEmpty(VM.SSN4) || VM.SSN4.Length != 4)
		{
			if (builder.Length > 0)
			{
				builder.Append('\n');
			}
			builder.Append("Last 4 SSN is required");
		}
		if (string.IsNullOrEmpty(VM.Address))
		{
			if (builder.Length > 0)
			{
				builder.Append('\n');
			}
			builder.Append("Address is required");
		}
		if (string.IsNullOrEmpty(VM.City))
		{
			if (builder.Length > 0)
			{
				builder.Append('\n');
			}
			builder.Append("City is required");
		}
		// Requires exactly two characters, so a full state name is rejected with the "required"
		// message.
		if (string.IsNullOrEmpty(VM.State) || VM.State.Length != 2)
		{
			if (builder.Length > 0)
			{
				builder.Append('\n');
			}
			builder.Append("State is required");
		}
		// Exactly five characters are required, so a nine-digit or hyphenated ZIP fails.
		if (string.IsNullOrEmpty(VM.ZipCode) || VM.ZipCode.Length != 5)
		{
			if (builder.Length > 0)
			{
				builder.Append('\n');
			}
			builder.Append("Zip Code is required");
		}
		if (string.IsNullOrEmpty(VM.PhoneNumber))
		{
			if (builder.Length > 0)
			{
				builder.Append('\n');
			}
			builder.Append("Phone # is required");
		}
		// Two input formats are accepted: one containing '/' and a compact eight-character one;
		// each branch repeats the same range checks with slightly different message wording.
		if (string.IsNullOrEmpty(VM.BirthDate))
		{
			if (builder.Length > 0)
			{
				builder.Append('\n');
			}
			builder.Append("Birth Date is required");
		}
		else
		{
			// Slash form is month/day/year: "5/3/1990" splits into parts[0]=5 (month), parts[1]=3
			// (day), parts[2]=1990 (year); leading zeros are optional.
			if (VM.BirthDate.Contains("/"))
			{
				string[] parts = VM.BirthDate.Split('/');
				// Input such as "5/1990" (two parts) or "5/3/19/90" (four parts) stops here with
				// the format message and no number parsing.
				if (parts.Length != 3)
				{
					if (builder.Length > 0)
					{
						builder.Append('\n');
					}
					builder.Append("Birth Date format invalid, MM/DD/YYYY");
				}
				else
				{
					bool invalidDateOfBirth = false;
					// Day is checked against the generic 1 to 31 range first; the month-specific
					// limit comes later, once month and year are known to be valid.
					if (!int.TryParse(parts[1], out day))
					{
						if (builder.Length > 0)
						{
							builder.Append('\n');
						}
						builder.Append("Birth Date has invalid day");
						invalidDateOfBirth = true;
					}
					else
					{
						if (day < 1 || day > 31)
						{
							if (builder.Length > 0)
							{
								builder.Append('\n');
							}
							builder.Append("Birth Date has invalid day");
							invalidDateOfBirth = true;
						}
					}
					if (!int.TryParse(parts[0], out month))
					{
						if (builder.Length > 0)
						{
							builder.Append('\n');
						}
						builder.Append("Birth Date has invalid month");
						invalidDateOfBirth = true;
					}
					else
					{
						if (month < 1 || month > 12)
						{
							if (builder.Length > 0)
							{
								builder.Append('\n');
							}
							builder.Append("Birth Date has invalid month");
							invalidDateOfBirth = true;
						}
					}
					if (!int.TryParse(parts[2], out year))
					{
						if (builder.Length > 0)
						{
							builder.Append('\n');
						}
						builder.Append("Birth Date has invalid year");
						invalidDateOfBirth = true;
					}
					else
					{
						// The year must fall between 1900 and the current calendar year inclusive;
						// the age check below then rules out recent years.
						if (year < 1900 || year > DateTime.Now.Year)
						{
							if (builder.Length > 0)
							{
								builder.Append('\n');
							}
							builder.Append("Birth Date has invalid year");
							invalidDateOfBirth = true;
						}
					}
					// The flag guard is required because DateTime.DaysInMonth throws for a month
					// outside 1 to 12; with month 2 of a non-leap year, day 29 passes the 1 to 31
					// check but fails here since DaysInMonth returns 28.
					if (!invalidDateOfBirth && day > DateTime.DaysInMonth(year, month))
					{
						if (builder.Length > 0)
						{
							builder.Append('\n');
						}
						builder.Append("Birth Date has invalid day");
						invalidDateOfBirth = true;
					}
					if (!invalidDateOfBirth)
					{
						// Subtracts 21 years from now; a birth date later than that instant means
						// the person turns 21 after today, so someone whose 21st birthday is
						// tomorrow is rejected.
						var today21 = DateTime.Now.AddYears(-21);
						// Builds a string such as "1990-5-3" and parses it; the earlier checks
						// make the parts a real calendar date.
						if (Convert.ToDateTime(year + "-" + month + "-" + day) > today21)
						{
							if (builder.Length > 0)
							{
								builder.Append('\n');
							}
							builder.Append("Birth Date is less than 21 years old");
						}
					}
				}
			}
			else
			{
				// Compact form must be exactly eight characters, MMDDYYYY; "5031990" (seven
				// characters) is rejected here.
				if (VM.BirthDate.Length != 8)
				{
					if (builder.Length > 0)
					{
						builder.Append('\n');
					}
					builder.Append("Date of Birth format invalid, MM/DD/YYYY");
				}
				else
				{
					bool invalidBirthDate = false;
					// Fixed offsets: for "05031990", Substring(0,2) gives month 05, Substring(2,2)
					// gives day 03 and Substring(4,4) gives year 1990.
					if (!int.TryParse(VM.BirthDate.Substring(2, 2), out day))
					{
						if (builder.Length > 0)
						{
							builder.Append('\n');
						}
						builder.Append("Date of Birth has invalid day");
						invalidBirthDate = true;
					}
					else
					{
						if (day < 1 || day > 31)
						{
							if (builder.Length > 0)
							{
								builder.Append('\n');
							}
							builder.Append("Date of Birth has invalid day");
							invalidBirthDate = true;
						}
					}
					if (!int.TryParse(VM.BirthDate.Substring(0, 2), out month))
					{
						if (builder.Length > 0)
						{
							builder.Append('\n');
						}
						builder.Append("Date of Birth has invalid month");
						invalidBirthDate = true;
					}
					else
					{
						if (month < 1 || month > 12)
						{
							if (builder.Length > 0)
							{
								builder.Append('\n');
							}
							builder.Append("Date of Birth has invalid month");
							invalidBirthDate = true;
						}
					}
					if (!int.TryParse(VM.BirthDate.Substring(4, 4), out year))
					{
						if (builder.Length > 0)
						{
							builder.Append('\n');
						}
						builder.Append("Date of Birth has invalid year");
						invalidBirthDate = true;
					}
					else
					{
						if (year < 1900 || year > DateTime.Now.Year)
						{
							if (builder.Length > 0)
							{
								builder.Append('\n');
							}
							builder.Append("Date of Birth has invalid year");
							invalidBirthDate = true;
						}
					}
					// Same DaysInMonth guard as the slash branch: month and year must already be
					// valid before the month-length lookup.
					if (!invalidBirthDate && day > DateTime.DaysInMonth(year, month))
					{
						if (builder.Length > 0)
						{
							builder.Append('\n');
						}
						builder.Append("Date of Birth has invalid day");
						invalidBirthDate = true;
					}
					if (!invalidBirthDate)
					{
						var today21 = DateTime.Now.AddYears(-21);
						// Same under-21 comparison as the slash branch, using the compact-format
						// values.
						if (Convert.ToDateTime(year + "-" + month + "-" + day) > today21)
						{
							if (builder.Length > 0)
							{
								builder.Append('\n');
							}
							builder.Append("Date of Birth is less than 21 years old");
						}
					}
				}
			}
		}
		// Unlike the other fields, email is checked against a pattern, and only when it is
		// present.
		if (string.IsNullOrEmpty(VM.Email))
		{
			if (builder.Length > 0)
			{
				builder.Append('\n');
			}
			builder.Append("Email is required");
		}
		else
		{
			try
			{
				// The pattern needs one or more allowed characters, '@', more allowed characters,
				// a dot and an alphanumeric final label at the end of the string; it is anchored
				// only at the end, so the match may begin anywhere in the trimmed input.
				Regex emailRegex = new Regex(@"([a-zA-Z0-9Ã±Ã‘\-\\_\\.]+)@([a-zA-Z0-9Ã±Ã‘\-\\_\\.]+)\.([a-zA-Z0-9]+)$");
				if (!emailRegex.IsMatch(VM.Email.Trim()))
				{
					if (builder.Length > 0)
					{
						builder.Append('\n');
					}
					builder.Append("Email is invalid");
				}
			}
			catch
			{
				// Any exception from building or running the pattern is reported as an invalid
				// email rather than escaping the handler.
				if (builder.Length > 0)
				{
					builder.Append('\n');
				}
				builder.Append("Email is invalid");
			}
		}

		// The builder itself is returned so HandleSubmit can test its Length and turn it into the
		// error label text.
		return (builder, year, month, day);
	}

	/// <summary>
	/// Expects year, month and day that ValidateSubmitRequest already accepted; returns (true, "")
	/// on a pass, (false, "Verification") on a reported failure, and (false, "Submission") when no
	/// identifier comes back or anything throws.
	/// </summary>
	private async Task<(bool, string)> DoCYROTORVerify(int year, int month, int day)
	{
		bool verified = false;
		string errorType = "";
		//Split DOB to send to service in yyyyMMdd format
		DateTime dateOfBirth = Convert.ToDateTime(year + "-" + month + "-" + day);
		try
		{
			// The request is filled from the view model by its constructor; only the date of birth
			// is set here, as an eight-digit yyyyMMdd string such as "19900503".
			LexisNexisInstantVerifyCYROTORRequest request=new LexisNexisInstantVerifyCYROTORRequest(VM);
			request.account_date_of_birth = dateOfBirth.ToString("yyyyMMdd");

			CyrotorAgeVerificationCust cyrotorAgeVerificationCust = new CyrotorAgeVerificationCust();
			cyrotorAgeVerificationCust.cyrotor_age_verification_cust_id = 0;
			cyrotorAgeVerificationCust.first_name = request.account_first_name;
			cyrotorAgeVerificationCust.last_name = request.account_last_name;
			cyrotorAgeVerificationCust.city = request.account_address_city;
			cyrotorAgeVerificationCust.birth_date = request.account_date_of_birth.Substring(0, 4) + "-" + request.account_date_of_birth.Substring(4, 2) + "-" + request.account_date_of_birth.Substring(6, 2);
			var existingLexID = "";
			string userCardId = "0";
			string userCustId = "0";
			string userCyrotorAgeId = "0";

			// ConfigureAwait(false) means the rest of this method may run off the UI thread, which
			// is why the failure methods dispatch their UI changes.
			var instantVerifyResponse = await SharedLexisNexisClient.InstantVerifyCYROTORProduction(request).ConfigureAwait(false);
			// A null status identifier is treated as a submission problem, not a failed
			// verification.
			if (instantVerifyResponse.integration_hub_results._a0v1amvr_CYROTOR.InstantID.tps_vendor_raw_response.Status.LexID != null)
			{
				existingLexID = instantVerifyResponse.integration_hub_results._a0v1amvr_CYROTOR.InstantID.tps_vendor_raw_response.Status.LexID;
				// Reads the second product's status, so a response with fewer than two products
				// throws and the catch reports "Submission".
				if (instantVerifyResponse.integration_hub_results._a0v1amvr_CYROTOR.InstantID.tps_vendor_raw_response.Products[1].ProductStatus == "pass")
				{
					// When no one is signed in, card and customer ids stay "0", but CardNumber is
					// still read from Profile below.
					if (StaticUtilities.UserSignedIn)
					{
						userCardId = Profile.CardID;
						userCustId = Profile.CustID;
					}

					CyrotorAgeVerificationCust cyrotorAgeVerificationCustUser = new CyrotorAgeVerificationCust();
					// userCyrotorAgeId is always "0" here, so the saved record is sent with id 0.
					cyrotorAgeVerificationCustUser.cyrotor_age_verification_cust_id = Convert.ToInt32(userCyrotorAgeId);
					cyrotorAgeVerificationCustUser.card_id = Convert.ToInt32(userCardId);
					cyrotorAgeVerificationCustUser.cust_id = Convert.ToInt32(userCustId);
					// Comes from the profile captured in the constructor, regardless of sign-in
					// state.
					cyrotorAgeVerificationCustUser.card_num = Profile.CardNumber;
					cyrotorAgeVerificationCustUser.lex_id = existingLexID;
					cyrotorAgeVerificationCustUser.age_verification_status = 1;
					cyrotorAgeVerificationCustUser.first_name = request.account_first_name;
					cyrotorAgeVerificationCustUser.last_name = request.account_last_name;
					cyrotorAgeVerificationCustUser.address = request.account_address_street1;
					cyrotorAgeVerificationCustUser.city = request.account_address_city;
					cyrotorAgeVerificationCustUser.state = request.account_address_state;
					cyrotorAgeVerificationCustUser.zip = request.account_address_zip;
					cyrotorAgeVerificationCustUser.email_addr = request.account_email;
					// Cuts the eight-character yyyyMMdd value at offsets 0, 4 and 6 to give
					// yyyy-MM-dd, the form stored in the record.
					cyrotorAgeVerificationCustUser.birth_date = request.account_date_of_birth.Substring(0, 4) + "-" + request.account_date_of_birth.Substring(4, 2) + "-" + request.account_date_of_birth.Substring(6, 2);
					cyrotorAgeVerificationCustUser.phone = request.account_telephone;

					if (!string.IsNullOrEmpty(LoadedData.CyrotorRbdsCode))
					{
						//always send the rbdsCode in even if user is logged out
						cyrotorAgeVerificationCustUser.rbds_code = LoadedData.CyrotorRbdsCode;
					}
					else
					{
						//No rbdsCode found on user account, or during signin
						cyrotorAgeVerificationCustUser.rbds_code = "0";
					}

					// insert_user is set only when no rbds code was loaded, which is the same
					// condition that produced rbds_code "0" above.
					if (string.IsNullOrEmpty(LoadedData.CyrotorRbdsCode))
					{
						cyrotorAgeVerificationCustUser.insert_user = "MobileApp";
					}

					cyrotorAgeVerificationCustUser.last_modified_user = "MobileApp";
					// The account id comes from a static value rather than from the captured
					// profile.
					cyrotorAgeVerificationCustUser.account_id = StaticUtilities.StaticAccountIdInt;

					//Update database with account information
					await SharedClient.UpdateCyrotorAgeVerificationCustByModel(cyrotorAgeVerificationCustUser).ConfigureAwait(false);

					//Save deviceSpecs for EAIV
					App.DeviceSpecRepo.UpSertDeviceSpec("RJREAIVStatus", "1");
					App.DeviceSpecRepo.UpSertDeviceSpec("AlcoholAgeVerified", "YES");
					// Set only after the database update and both device-spec writes finish; if
					// any of them throws, the catch reports "Submission" instead.
					verified = true;
				}
				else
				{
					errorType = "Verification";
				}
			}
			else
			{
				// No status identifier came back, so this is reported as a submission problem.
				errorType = "Submission";
			}
		}
		catch (Exception ex)
		{
			// Every exception, including non-numeric profile ids in Convert.ToInt32 and a failed
			// date parse, ends up as "Submission"; the exception itself is not logged.
			errorType = "Submission";
		}

		return (verified, errorType);
	}
	/// <summary>
	/// Dispatches to the main thread so it can be called from continuations that are not on the UI
	/// thread; it also re-enables the submit button that ClearErrors disabled.
	/// </summary>
	private void FailedVerification()
	{
		MainThread.BeginInvokeOnMainThread(() =>
		{
			btnSubmit.IsEnabled = true;
			lblVerifyError.Text = "Unable to verify with information provided.";
			lblVerifyError.IsVisible = true;
		});
	}

	/// <summary>
	/// Same dispatch and button handling as FailedVerification, with the generic retry text; it is
	/// used for every error type other than "Verification".
	/// </summary>
	private void FailedSubmission()
	{
		MainThread.BeginInvokeOnMainThread(() =>
		{
			btnSubmit.IsEnabled = true;
			lblVerifyError.Text = "Unexpected error occurred.\nPlease try again later.";
			lblVerifyError.IsVisible = true;
		});
	}

	/// <summary>
	/// Returns (true, "") when a stored status is already positive or a remote check passes and its
	/// record is saved; (false, "Verification") when a check fails; (false, "Exception") when
	/// anything throws outside the nested fallback.
	/// </summary>
	private async Task<(bool, string)> DoTalrizoVerify(int year, int month, int day)
	{
		bool verified = false;
		string errorType = "";
		//Split DOB to send to service in yyyyMMdd format
		DateTime dateOfBirth = Convert.ToDateTime(year + "-" + month + "-" + day);
		try
		{
			// Every field is trimmed and upper-cased; street2 is always empty and the birth date
			// is sent as yyyyMMdd.
			LexisNexisInstantVerifyRequest instantVerifyRequest = new LexisNexisInstantVerifyRequest()
			{
				account_first_name = VM.FirstName.Trim().ToUpper(),
				account_last_name = VM.LastName.Trim().ToUpper(),
				account_address_street1 = VM.Address.Trim().ToUpper(),
				account_address_street2 = "",
				account_address_city = VM.City.Trim().ToUpper(),
				account_address_state = VM.State.Trim().ToUpper(),
				account_address_zip = VM.ZipCode.Trim().ToUpper(),
				account_telephone = VM.PhoneNumber.Trim().ToUpper(),
				account_date_of_birth = dateOfBirth.ToString("yyyyMMdd"),
				account_email = VM.Email.Trim().ToUpper()
			};

			// Starts as a lookup key with id 0 and zero card and customer ids; when a stored row
			// is found, it is overwritten with that row's values.
			TalrizoEAIVCust requestTalrizoEAIVCust = new TalrizoEAIVCust();
			requestTalrizoEAIVCust.talrizo_eaiv_cust_id = 0;
			requestTalrizoEAIVCust.card_id = 0;
            requestTalrizoEAIVCust.cust_id = 0;
            requestTalrizoEAIVCust.first_name = instantVerifyRequest.account_first_name;
            requestTalrizoEAIVCust.last_name = instantVerifyRequest.account_last_name;
            requestTalrizoEAIVCust.city = instantVerifyRequest.account_address_city;
            requestTalrizoEAIVCust.dob = instantVerifyRequest.account_date_of_birth.Substring(0, 4) + "-" + instantVerifyRequest.account_date_of_birth.Substring(4, 2) + "-" + instantVerifyRequest.account_date_of_birth.Substring(6, 2);

            // A non-numeric CardID or CustID leaves the corresponding id at 0 because the TryParse
            // result is ignored.
            if (StaticUtilities.UserSignedIn)
            {
                string userCardId = Profile.CardID;
                string userCustId = Profile.CustID;
                int firstCardId = 0;
                Int32.TryParse(userCardId, out firstCardId);

                int firstCustId = 0;
                Int32.TryParse(userCustId, out firstCustId);

                requestTalrizoEAIVCust.card_id = firstCardId;
                requestTalrizoEAIVCust.cust_id = firstCustId;
            }

            int currentEAIVStatus = 0;
            // Only the first returned row is read; a null table or zero rows leaves
            // currentEAIVStatus at 0, which forces a remote check.
            var talrizoEAIVCustDataTable = await SharedClient.SelectTalrizoEAIVCustByModel(requestTalrizoEAIVCust).ConfigureAwait(false);
			if (talrizoEAIVCustDataTable != null && talrizoEAIVCustDataTable.Rows.Count > 0)
			{
				//Get EAIV status
				currentEAIVStatus = Convert.ToInt32(talrizoEAIVCustDataTable.Rows[0]["eaiv_status"]);

				requestTalrizoEAIVCust.talrizo_eaiv_cust_id = Convert.ToInt32(talrizoEAIVCustDataTable.Rows[0]["talrizo_eaiv_cust_id"]);
				// Null database values turn into empty strings through ToString, so this check
				// keeps the signed-in ids instead of converting an empty value.
				if (!string.IsNullOrEmpty(talrizoEAIVCustDataTable.Rows[0]["card_id"].ToString()))
				{
					requestTalrizoEAIVCust.card_id = Convert.ToInt32(talrizoEAIVCustDataTable.Rows[0]["card_id"]);
				}
				if (!string.IsNullOrEmpty(talrizoEAIVCustDataTable.Rows[0]["cust_id"].ToString()))
				{
					requestTalrizoEAIVCust.cust_id = Convert.ToInt32(talrizoEAIVCustDataTable.Rows[0]["cust_id"]);
				}
				requestTalrizoEAIVCust.card_num = talrizoEAIVCustDataTable.Rows[0]["card_num"].ToString();
				requestTalrizoEAIVCust.lex_id = talrizoEAIVCustDataTable.Rows[0]["lex_id"].ToString();
				requestTalrizoEAIVCust.eaiv_status = currentEAIVStatus;
				requestTalrizoEAIVCust.first_name = talrizoEAIVCustDataTable.Rows[0]["first_name"].ToString();
				requestTalrizoEAIVCust.last_name = talrizoEAIVCustDataTable.Rows[0]["last_name"].ToString();
				requestTalrizoEAIVCust.address = talrizoEAIVCustDataTable.Rows[0]["address"].ToString();
				requestTalrizoEAIVCust.city = talrizoEAIVCustDataTable.Rows[0]["city"].ToString();
				requestTalrizoEAIVCust.state = talrizoEAIVCustDataTable.Rows[0]["state"].ToString();
				requestTalrizoEAIVCust.zip = talrizoEAIVCustDataTable.Rows[0]["zip"].ToString();
				requestTalrizoEAIVCust.email = talrizoEAIVCustDataTable.Rows[0]["email_addr"].ToString();
				requestTalrizoEAIVCust.dob = Convert.ToDateTime(talrizoEAIVCustDataTable.Rows[0]["birth_date"]).ToString("yyyyMMdd");

                requestTalrizoEAIVCust.phone = talrizoEAIVCustDataTable.Rows[0]["phone"].ToString();
				requestTalrizoEAIVCust.tobaccoResponses = talrizoEAIVCustDataTable.Rows[0]["tobacco_responses"].ToString();

				//Update device specs with any existing app user persona information
				StaticUtilities.UpdateUserEAIVInformation(requestTalrizoEAIVCust);
			}
			// A stored status above zero counts as verified without calling the remote service or
			// writing a new record.
			if (currentEAIVStatus > 0)
			{
				verified = true;
			}
			else
			{
				//Perform Certify Age
				var instantVerifyResponse = InstantVerifyAlternate(instantVerifyRequest);
				// When the first product did not pass, or no identifier came back, the SSN-based
				// check is tried instead.
				if (!instantVerifyResponse.DiscoveryPassed)
				{
					AgeVerifyAlternateVM vm = new AgeVerifyAlternateVM();
					// DoTalrizoAlternateVerify catches its own exceptions and reports
					// "Submission", so this catch only logs what escapes it; then verified stays
					// false and errorType stays empty, which HandleSubmit shows as the generic
					// error.
					try
					{
						(verified, errorType) = DoTalrizoAlternateVerify().GetAwaiter().GetResult();
					}
					catch(Exception ex)
					{
						StaticUtilities.DebugMessage(ex.Message);
					}
				}
				else
				{
					// PrimaryFiveVerified needs all five of the age, full DOB, month-year, year
					// and death-match items to pass.
					if (!instantVerifyResponse.PrimaryFiveVerified)
					{
						//If user does not have a match with the primary 5 element, do not retry with the DOB from the DataVerification and AutoSourced pesonas
						errorType = "Verification";
					}
					else
					{
						// The five core items passed but identity occupancy did not, so the
						// SSN-based check runs as a second attempt.
						if (!instantVerifyResponse.IdentityOccupancyVerified)
						{
							(verified, errorType) = DoTalrizoAlternateVerify().GetAwaiter().GetResult();
						}
						else
						{
							//Get any existing EAIV data from user
							App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVId", out var existingTalrizoEAIVId);
							App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVCardId", out var existingEAIVCardId);
							App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVCustId", out var existingEAIVCustId);
							App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVCardNum", out var existingEAIVCardNum);
							App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVTobaccoResponses", out var existingEAIVTobaccoResponses);

							int talrizoEAIVCustId = 0;
							int eaivCardId = 0;
							int eaivCustId = 0;
							string eaivCardNum = "";

							// Only the stored record id is tested for emptiness; the stored card
							// and customer values are converted as read, and a non-numeric one
							// throws into the outer catch, which reports "Exception".
							if (!string.IsNullOrEmpty(existingTalrizoEAIVId))
							{
								talrizoEAIVCustId = Convert.ToInt32(existingTalrizoEAIVId);
								eaivCardId = Convert.ToInt32(existingEAIVCardId);
								eaivCustId = Convert.ToInt32(existingEAIVCustId);
								eaivCardNum = existingEAIVCardNum;
							}

							// The signed-in profile ids replace the stored device values, but only
							// when they parse as integers.
							if (StaticUtilities.UserSignedIn)
							{
								int cardId = 0;
								if (Int32.TryParse(Profile.CardID, out cardId))
								{
									eaivCardId = cardId;
								}
								int custId = 0;
								if (Int32.TryParse(Profile.CustID, out custId))
								{
									eaivCustId = custId;
								}
							}

							TalrizoEAIVCust tgtTalrizoEAIVCust = new TalrizoEAIVCust();
							tgtTalrizoEAIVCust.talrizo_eaiv_cust_id = talrizoEAIVCustId;
							tgtTalrizoEAIVCust.card_id = eaivCardId;
							tgtTalrizoEAIVCust.cust_id = eaivCustId;
							tgtTalrizoEAIVCust.card_num = eaivCardNum;
							// The saved record takes the identifier from this response and status
							// 1, with personal fields from the trimmed, upper-cased request.
							tgtTalrizoEAIVCust.lex_id = instantVerifyResponse.LexId;
							tgtTalrizoEAIVCust.eaiv_status = 1;
							tgtTalrizoEAIVCust.first_name = instantVerifyRequest.account_first_name;
							tgtTalrizoEAIVCust.last_name = instantVerifyRequest.account_last_name;
							tgtTalrizoEAIVCust.address = instantVerifyRequest.account_address_street1;
							tgtTalrizoEAIVCust.city = instantVerifyRequest.account_address_city;
							tgtTalrizoEAIVCust.state = instantVerifyRequest.account_address_state;
							tgtTalrizoEAIVCust.zip = instantVerifyRequest.account_address_zip;
							tgtTalrizoEAIVCust.email = instantVerifyRequest.account_email;
							tgtTalrizoEAIVCust.dob = instantVerifyRequest.account_date_of_birth.Substring(0, 4) + "-" + instantVerifyRequest.account_date_of_birth.Substring(4, 2) + "-" + instantVerifyRequest.account_date_of_birth.Substring(6, 2);

							tgtTalrizoEAIVCust.phone = instantVerifyRequest.account_telephone;
							tgtTalrizoEAIVCust.tobaccoResponses = "";
							tgtTalrizoEAIVCust.channel = "MOBILE";
							tgtTalrizoEAIVCust.insert_user = "SymeVel";
							tgtTalrizoEAIVCust.last_modified_user = "SymeVel";
							tgtTalrizoEAIVCust.account_id = StaticUtilities.StaticAccountIdInt;

							// Tobacco responses already cached on the device are carried into the
							// new record; otherwise an empty string is sent.
							if (!string.IsNullOrEmpty(existingEAIVTobaccoResponses))
							{
								tgtTalrizoEAIVCust.tobaccoResponses = existingEAIVTobaccoResponses;
							}

							// The save is awaited with ConfigureAwait(false), so what follows may
							// run off the UI thread.
							int resultTalrizoEAIVCustId = await SharedClient.UpdateTalrizoEAIVCustByModel(tgtTalrizoEAIVCust).ConfigureAwait(false);
							// A returned id greater than 1 replaces the one sent; otherwise the
							// record keeps the id it was sent with before being cached on the
							// device.
							if (resultTalrizoEAIVCustId > 1)
							{
								tgtTalrizoEAIVCust.talrizo_eaiv_cust_id = resultTalrizoEAIVCustId;
							}

							//Update device specs with any existing app user persona information
							StaticUtilities.UpdateUserEAIVInformation(tgtTalrizoEAIVCust);
							// Verified is set only after the save and the device-spec update
							// finish.
							verified = true;
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Labelled "Exception", which HandleSubmit treats like any other non-"Verification"
			// error and shows the generic message.
			errorType = "Exception";
		}

		return (verified, errorType);
	}

	/// <summary>
	/// Takes no date arguments, so it re-parses VM.BirthDate itself; it returns (true, "") after
	/// saving a record, (false, "Verification") when the checks fail, and (false, "Submission") on
	/// any exception.
	/// </summary>
	private async Task<(bool, string)> DoTalrizoAlternateVerify()
	{
		bool verified = false;
		string errorType = "";
		try
		{
			int altDay = 0;
			int altMonth = 0;
			int altYear = 0;

			// Unlike DoTalrizoVerify, these fields are upper-cased but not trimmed, and the SSN
			// digits are sent as entered with type "US_SSN4".
			LexisNexisInstantVerifySsn4Request instantVerifyRequestSsn4 = new LexisNexisInstantVerifySsn4Request();

			instantVerifyRequestSsn4.national_id_number = VM.SSN4;
			instantVerifyRequestSsn4.national_id_type = "US_SSN4";
			instantVerifyRequestSsn4.account_first_name = VM.FirstName.ToUpper();
            instantVerifyRequestSsn4.account_last_name = VM.LastName.ToUpper();
            instantVerifyRequestSsn4.account_address_street1 = VM.Address.ToUpper();
            instantVerifyRequestSsn4.account_address_street2 = "";
            instantVerifyRequestSsn4.account_address_city = VM.City.ToUpper();
            instantVerifyRequestSsn4.account_address_state = VM.State.ToUpper();
            instantVerifyRequestSsn4.account_address_zip = VM.ZipCode.ToUpper();
            instantVerifyRequestSsn4.account_telephone = VM.PhoneNumber.ToUpper();

			// Uses the same two formats as ValidateSubmitRequest, month/day/year with slashes or
			// MMDDYYYY; TryParse failures are ignored and leave 0.
			if (VM.BirthDate.Contains("/"))
			{
				string[] parts = VM.BirthDate.Split('/');
				Int32.TryParse(parts[1], out altDay);
				Int32.TryParse(parts[0], out altMonth);
				Int32.TryParse(parts[2], out altYear);
			}
			else
			{
				Int32.TryParse(VM.BirthDate.Substring(2, 2), out altDay);
				Int32.TryParse(VM.BirthDate.Substring(0, 2), out altMonth);
				Int32.TryParse(VM.BirthDate.Substring(4, 4), out altYear);
			}

			// If any part stayed 0, the built string (for example "0-0-0") does not parse and the
			// exception becomes "Submission".
			DateTime alternateDateOfBirth = Convert.ToDateTime(altYear + "-" + altMonth + "-" + altDay);
            instantVerifyRequestSsn4.account_date_of_birth = alternateDateOfBirth.ToString("yyyyMMdd");
            instantVerifyRequestSsn4.account_email = VM.Email.ToUpper();
            var alternateInstantVerifyResponse = InstantVerifySsn4(instantVerifyRequestSsn4);
			// Passing requires all five core items and the SSN-to-full-name match; identity
			// occupancy is not required on this path.
			if (alternateInstantVerifyResponse.PrimaryFiveVerified && alternateInstantVerifyResponse.Ssn4FullNameMatch)
			{
				//Get any existing EAIV data from user
				App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVId", out var existingTalrizoEAIVId);
				App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVCardId", out var existingEAIVCardId);
				App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVCustId", out var existingEAIVCustId);
				App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVCardNum", out var existingEAIVCardNum);
				App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVTobaccoResponses", out var existingEAIVTobaccoResponses);

				int talrizoEAIVCustId = 0;
				int eaivCardId = 0;
				int eaivCustId = 0;
				string eaivCardNum = "";

				// Same default rules as DoTalrizoVerify: stored ids are used when a stored record
				// id exists, and parsed signed-in profile ids override them below.
				if (!string.IsNullOrEmpty(existingTalrizoEAIVId))
				{
					talrizoEAIVCustId = Convert.ToInt32(existingTalrizoEAIVId);
					eaivCardId = Convert.ToInt32(existingEAIVCardId);
					eaivCustId = Convert.ToInt32(existingEAIVCustId);
					eaivCardNum = existingEAIVCardNum;
				}

				if (StaticUtilities.UserSignedIn)
				{
					int cardId = 0;
					if (Int32.TryParse(Profile.CardID, out cardId))
					{
						eaivCardId = cardId;
					}
					int custId = 0;
					if (Int32.TryParse(Profile.CustID, out custId))
					{
						eaivCustId = custId;
					}
				}

				TalrizoEAIVCust tgtTalrizoEAIVCust = new TalrizoEAIVCust();
				tgtTalrizoEAIVCust.talrizo_eaiv_cust_id = talrizoEAIVCustId;
				tgtTalrizoEAIVCust.card_id = eaivCardId;
				tgtTalrizoEAIVCust.cust_id = eaivCustId;
				tgtTalrizoEAIVCust.card_num = eaivCardNum;
				tgtTalrizoEAIVCust.lex_id = alternateInstantVerifyResponse.LexId;
				tgtTalrizoEAIVCust.eaiv_status = 1;
				tgtTalrizoEAIVCust.first_name = instantVerifyRequestSsn4.account_first_name;
				tgtTalrizoEAIVCust.last_name = instantVerifyRequestSsn4.account_last_name;
				tgtTalrizoEAIVCust.address = instantVerifyRequestSsn4.account_address_street1;
				tgtTalrizoEAIVCust.city = instantVerifyRequestSsn4.account_address_city;
				tgtTalrizoEAIVCust.state = instantVerifyRequestSsn4.account_address_state;
				tgtTalrizoEAIVCust.zip = instantVerifyRequestSsn4.account_address_zip;
				tgtTalrizoEAIVCust.email = instantVerifyRequestSsn4.account_email;
				tgtTalrizoEAIVCust.dob = instantVerifyRequestSsn4.account_date_of_birth.Substring(0, 4) + "-" + instantVerifyRequestSsn4.account_date_of_birth.Substring(4, 2) + "-" + instantVerifyRequestSsn4.account_date_of_birth.Substring(6, 2);

				tgtTalrizoEAIVCust.phone = instantVerifyRequestSsn4.account_telephone;
				tgtTalrizoEAIVCust.tobaccoResponses = "";
				tgtTalrizoEAIVCust.channel = "MOBILE";
				tgtTalrizoEAIVCust.insert_user = "SymeVel";
				tgtTalrizoEAIVCust.last_modified_user = "SymeVel";
				tgtTalrizoEAIVCust.account_id = StaticUtilities.StaticAccountIdInt;

				if (!string.IsNullOrEmpty(existingEAIVTobaccoResponses))
				{
					tgtTalrizoEAIVCust.tobaccoResponses = existingEAIVTobaccoResponses;
				}

				// Only a returned id greater than 1 replaces the id sent, matching the rule in
				// DoTalrizoVerify.
				int resultTalrizoEAIVCustId = await SharedClient.UpdateTalrizoEAIVCustByModel(tgtTalrizoEAIVCust).ConfigureAwait(false);

				if (resultTalrizoEAIVCustId > 1)
				{
					tgtTalrizoEAIVCust.talrizo_eaiv_cust_id = resultTalrizoEAIVCustId;
				}

				//Update device specs with any existing app user persona information
				StaticUtilities.UpdateUserEAIVInformation(tgtTalrizoEAIVCust);
				verified = true;
			}
			else
			{
				// Reached whenever the core items or the name match did not pass, including when
				// no identifier came back and every flag stayed false.
				errorType = "Verification";
			}
		}
		catch (Exception ex)
		{
			// Logs the exception before reporting "Submission".
			StaticUtilities.DebugMessage(ex);
			errorType = "Submission";
		}

		return (verified, errorType);
	}

	/// <summary>
	/// Blocks on the remote call with GetAwaiter().GetResult() and does not catch exceptions, so
	/// the calling method's try block handles them; item names that are not listed below are
	/// ignored.
	/// </summary>
	private InternalInstantVerifyResponse InstantVerifySsn4(LexisNexisInstantVerifySsn4Request instantVerifyRequest)
	{
		InternalInstantVerifyResponse instantVerifyResponse = new InternalInstantVerifyResponse();
		bool fulfillsCertificationAge = false;
        bool fulfillsCertificationFull = false;
        bool fulfillsCertificationMonthAndYear = false;
        bool fulfillsCertificationYear = false;
        bool fulfillsCertificationLex = false;
        // A secure web API URL containing any of the three listed host names selects the sandbox
        // call; any other URL selects the live call, whose response nests under a different result
        // key.
        if (SharedClient._secureWebApiUrl.Contains("devwebapi.loyalty.example") || SharedClient._secureWebApiUrl.Contains("secureapi.dev.loyalty.example") || SharedClient._secureWebApiUrl.Contains("qawebapi.loyalty.example"))
        {
            var instantVerifyResponseRoot = SharedLexisNexisClient.InstantVerifyLast4SsnSandbox(instantVerifyRequest).GetAwaiter().GetResult();
			// With no identifier, no flag is set, so DiscoveryPassed, PrimaryFiveVerified,
			// IdentityOccupancyVerified and Ssn4FullNameMatch all come back false.
			if (instantVerifyResponseRoot.integration_hub_results._5dv3b3g5InstantVerifySSN4.InstantID.tps_vendor_raw_response.Status.LexID != null)
			{
				instantVerifyResponse.LexId = instantVerifyResponseRoot.integration_hub_results._5dv3b3g5InstantVerifySSN4.InstantID.tps_vendor_raw_response.Status.LexID;
				// Products[0] decides DiscoveryPassed; its individual items are not read.
				if (instantVerifyResponseRoot.integration_hub_results._5dv3b3g5InstantVerifySSN4.InstantID.tps_vendor_raw_response.Products[0].ProductStatus == "pass")
				{
					instantVerifyResponse.DiscoveryPassed = true;
				}

				// Products[1] holds the itemised results; each listed name sets its flag only when
				// its status is exactly "pass".
				foreach (Item item in instantVerifyResponseRoot.integration_hub_results._5dv3b3g5InstantVerifySSN4.InstantID.tps_vendor_raw_response.Products[1].Items)
				{
					switch (item.ItemName)
					{
						case "Age_Verification":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationAge = true;
							}
							break;
						case "IdentityOccupancyVerified":
							if (item.ItemStatus == "pass")
							{
								instantVerifyResponse.IdentityOccupancyVerified = true;
							}
							break;
						case "DOBFullVerified":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationFull = true;
							}
							break;
						case "DOBMonthYearVerified":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationMonthAndYear = true;
							}
							break;
						case "DOBYearVerified":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationYear = true;
							}
							break;
						case "LexIDDeathMatch":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationLex = true;
							}
							break;
						case "Ssn4FullNameMatch":
							if (item.ItemStatus == "pass")
							{
								instantVerifyResponse.Ssn4FullNameMatch = true;
							}
							break;
					}
				}
			}
        }
        else
        {
            var instantVerifyResponseRoot = SharedLexisNexisClient.InstantVerifyLast4Ssn(instantVerifyRequest).GetAwaiter().GetResult();
            if (instantVerifyResponseRoot.integration_hub_results._6x1vt4mkInstantVerifySSN4.InstantID.tps_vendor_raw_response.Status.LexID != null)
            {
                instantVerifyResponse.LexId = instantVerifyResponseRoot.integration_hub_results._6x1vt4mkInstantVerifySSN4.InstantID.tps_vendor_raw_response.Status.LexID;
                if (instantVerifyResponseRoot.integration_hub_results._6x1vt4mkInstantVerifySSN4.InstantID.tps_vendor_raw_response.Products[0].ProductStatus == "pass")
                {
                    instantVerifyResponse.DiscoveryPassed = true;
                }

				foreach (Item item in instantVerifyResponseRoot.integration_hub_results._6x1vt4mkInstantVerifySSN4.InstantID.tps_vendor_raw_response.Products[1].Items)
				{
					switch (item.ItemName)
					{
						case "Age_Verification":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationAge = true;
							}
							break;
						case "IdentityOccupancyVerified":
							if (item.ItemStatus == "pass")
							{
								instantVerifyResponse.IdentityOccupancyVerified = true;
							}
							break;
						case "DOBFullVerified":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationFull = true;
							}
							break;
						case "DOBMonthYearVerified":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationMonthAndYear = true;
							}
							break;
						case "DOBYearVerified":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationYear = true;
							}
							break;
						case "LexIDDeathMatch":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationLex = true;
							}
							break;
						case "Ssn4FullNameMatch":
							if (item.ItemStatus == "pass")
							{
								instantVerifyResponse.Ssn4FullNameMatch = true;
							}
							break;
					}
				}
            }
        }
		// All five core flags must pass; one missing or failed item, such as the month-year match,
		// makes PrimaryFiveVerified false.
		if (!fulfillsCertificationAge || !fulfillsCertificationFull || !fulfillsCertificationMonthAndYear || !fulfillsCertificationYear || !fulfillsCertificationLex)
		{
			instantVerifyResponse.PrimaryFiveVerified = false;
		}
		else
		{
			instantVerifyResponse.PrimaryFiveVerified = true;
		}

		return instantVerifyResponse;
	}

	/// <summary>
	/// Same structure as InstantVerifySsn4 without the SSN name match; DoTalrizoVerify reads
	/// DiscoveryPassed, PrimaryFiveVerified, IdentityOccupancyVerified and LexId from the result.
	/// </summary>
	private InternalInstantVerifyResponse InstantVerifyAlternate(LexisNexisInstantVerifyRequest instantVerifyRequest)
	{
		InternalInstantVerifyResponse instantVerifyResponse = new InternalInstantVerifyResponse();

		bool fulfillsCertificationAge = false;
		bool fulfillsCertificationFull = false;
		bool fulfillsCertificationMonthAndYear = false;
		bool fulfillsCertificationYear = false;
		bool fulfillsCertificationLex = false;
		// The same three host-name substrings as in InstantVerifySsn4 choose between the sandbox
		// call and the live call.
		if (SharedClient._secureWebApiUrl.Contains("devwebapi.loyalty.example") || SharedClient._secureWebApiUrl.Contains("secureapi.dev.loyalty.example") || SharedClient._secureWebApiUrl.Contains("qawebapi.loyalty.example"))
		{
            var instantVerifyResponseRoot = SharedLexisNexisClient.InstantVerifySandbox(instantVerifyRequest).GetAwaiter().GetResult();
            if (instantVerifyResponseRoot.integration_hub_results._5dv3b3g5InstantVerify.InstantVerify.tps_vendor_raw_response.Status.LexID != null)
			{
				instantVerifyResponse.LexId = instantVerifyResponseRoot.integration_hub_results._5dv3b3g5InstantVerify.InstantVerify.tps_vendor_raw_response.Status.LexID;
				if (instantVerifyResponseRoot.integration_hub_results._5dv3b3g5InstantVerify.InstantVerify.tps_vendor_raw_response.Products[0].ProductStatus == "pass")
				{
					instantVerifyResponse.DiscoveryPassed = true;
				}
				// Items are read from the second product; a response with fewer than two products
				// throws into DoTalrizoVerify's catch.
				foreach (Item item in instantVerifyResponseRoot.integration_hub_results._5dv3b3g5InstantVerify.InstantVerify.tps_vendor_raw_response.Products[1].Items)
				{
					switch (item.ItemName)
					{
						case "Age_Verification":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationAge = true;
							}
							break;
						case "IdentityOccupancyVerified":
							if (item.ItemStatus == "pass")
							{
								instantVerifyResponse.IdentityOccupancyVerified = true;
							}
							break;
						case "DOBFullVerified":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationFull = true;
							}
							break;
						case "DOBMonthYearVerified":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationMonthAndYear = true;
							}
							break;
						case "DOBYearVerified":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationYear = true;
							}
							break;
						case "LexIDDeathMatch":
							if (item.ItemStatus == "pass")
							{
								fulfillsCertificationLex = true;
							}
							break;
					}
				}
			}
		}
		else
		{
            var instantVerifyResponseRoot = SharedLexisNexisClient.InstantVerify(instantVerifyRequest).GetAwaiter().GetResult();
            if (instantVerifyResponseRoot.integration_hub_results._6x1vt4mkInstantVerify.InstantVerify.tps_vendor_raw_response.Status.LexID != null)
            {
                instantVerifyResponse.LexId = instantVerifyResponseRoot.integration_hub_results._6x1vt4mkInstantVerify.InstantVerify.tps_vendor_raw_response.Status.LexID;
                if (instantVerifyResponseRoot.integration_hub_results._6x1vt4mkInstantVerify.InstantVerify.tps_vendor_raw_response.Products[0].ProductStatus == "pass")
                {
                    instantVerifyResponse.DiscoveryPassed = true;
                }
                foreach (Item item in instantVerifyResponseRoot.integration_hub_results._6x1vt4mkInstantVerify.InstantVerify.tps_vendor_raw_response.Products[1].Items)
                {
                    switch (item.ItemName)
                    {
                        case "Age_Verification":
                            if (item.ItemStatus == "pass")
                            {
                                fulfillsCertificationAge = true;
                            }
                            break;
                        case "IdentityOccupancyVerified":
                            if (item.ItemStatus == "pass")
                            {
                                instantVerifyResponse.IdentityOccupancyVerified = true;
                            }
                            break;
                        case "DOBFullVerified":
                            if (item.ItemStatus == "pass")
                            {
                                fulfillsCertificationFull = true;
                            }
                            break;
                        case "DOBMonthYearVerified":
                            if (item.ItemStatus == "pass")
                            {
                                fulfillsCertificationMonthAndYear = true;
                            }
                            break;
                        case "DOBYearVerified":
                            if (item.ItemStatus == "pass")
                            {
                                fulfillsCertificationYear = true;
                            }
                            break;
                        case "LexIDDeathMatch":
                            if (item.ItemStatus == "pass")
                            {
                                fulfillsCertificationLex = true;
                            }
                            break;
                    }
                }
            }
        }

		// All five core items must have passed; when no identifier came back, every flag is false
		// and so is this result.
		instantVerifyResponse.PrimaryFiveVerified = fulfillsCertificationAge && fulfillsCertificationFull && fulfillsCertificationMonthAndYear && fulfillsCertificationYear && fulfillsCertificationLex;

		return instantVerifyResponse;
	}

}
