/*
 * Checks a profile or registration form field by field and reports one pass/fail flag plus one
 * message. InputIsValid runs each field validator in a fixed order, passing the same ref flag and
 * message through all of them. Validators only ever set the flag to false, and each failure
 * overwrites the message, so the caller sees the last failure in call order. Which fields are
 * mandatory comes from the shared InputField map, which must be populated first. The card and
 * phone checks call SharedClient and block on the result, so validation can wait on network calls.
 */
using Universal.Models;
using System.Text.RegularExpressions;
using Universal.WebClients;

namespace Universal.Utilities
{
    public static class InputValidator
    {
        /// <summary>
        /// Numbering starts at 1, so default(ReqType), which is 0, matches no member. The
        /// validators below read only some of these members as keys into InputField.
        /// </summary>
        public enum ReqType
        {
            FirstName = 1,
            LastName,
            Address1,
            Address2,
            City,
            State,
            ZipCode,
            PhoneNumber,
            EmailAddress,
            BirthMonth,
            BirthDay,
            EmailPromotion,
            TextPromotion,
            CardNumber,
            Recaptcha,
            FavoriteStore,
            Password
        }
        /// <summary>
        /// Maps each field to its settings, and only IsRequired is read here. While it is null, the
        /// birth date, address, city, state and zip checks treat those fields as optional, but
        /// ValidatePassword dereferences it unconditionally. Once it is set, those checks index it
        /// directly, so a missing key throws KeyNotFoundException rather than meaning the field is
        /// optional.
        /// </summary>
        public static Dictionary<ReqType, RegistrationField>? InputField { get; set; }

        /// <summary>
        /// Returns true only when every validator leaves the flag true. The card check sets
        /// tgtProgramId. skipPassword omits the password check entirely, and phoneUnchanged lets a
        /// member keep a number that the lookup reports as in use.
        /// </summary>
        public static bool InputIsValid(ProfileInput data, ref string failMessage, ref int tgtProgramId
            , bool skipPassword = false, bool phoneUnchanged = false)
        {
            var isValid = true;
            if (!skipPassword)
            {
                // The password runs first. The phone check only calls the remote lookup while
                // isValid is still true, so a password failure also skips that lookup.
                ValidatePassword(data.Password, data.PasswordConfirm, ref isValid, ref failMessage);
            }

            // Order decides the message: with a password mismatch and an empty first name,
            // failMessage ends as "First Name is Required", because the first-name check runs
            // later.
            ValidatePhoneNumber(data.PhoneNumber, ref isValid, ref failMessage, phoneUnchanged);
            ValidateZipCode(data.Zip, ref isValid, ref failMessage);
            ValidateState(data.State, ref isValid, ref failMessage);
            ValidateCity(data.City, ref isValid, ref failMessage);
            ValidateAddress(data.Address, ref isValid, ref failMessage);
            ValidateGender(data.Gender, ref isValid, ref failMessage);
            // Null birth parts become empty strings, so the month and day checks treat them as
            // absent instead of dereferencing null.
            ValidateBirthDate(data.BirthDay ?? "", data.BirthMonth ?? "", ref isValid, ref failMessage);
            ValidateLastName(data.LastName, ref isValid, ref failMessage);
            ValidateFirstName(data.FirstName, ref isValid, ref failMessage);
            ValidateEmail(data.Email, ref isValid, ref failMessage);
            // Runs last, so a card failure's message replaces any earlier one.
            ValidateCardNumber(data.CardNumber, ref isValid, ref failMessage, ref tgtProgramId);

            return isValid;
        }

        /// <summary>
        /// An empty card number is accepted and selects the static program id. Otherwise the number
        /// must pass IsNumeric, and then SharedClient maps it to a program id synchronously; any id
        /// other than the static one is rejected. tgtProgramId keeps the looked-up id even on
        /// rejection, and is left untouched when the number is not numeric.
        /// </summary>
        public static void ValidateCardNumber(string cardNumber, ref bool valid, ref string failMessage, ref int tgtProgramId)
        {
            if (string.IsNullOrEmpty(cardNumber))
            {
                tgtProgramId = StaticUtilities.StaticProgramIdInt;
                return;
            }
            if (!StaticUtilities.IsNumeric(cardNumber))
            {
                valid = false;
                failMessage = "Card Number must be a Number";
                return;
            }
            tgtProgramId = SharedClient.SelectProgramIdByCardNumber(cardNumber).GetAwaiter().GetResult();
            if( tgtProgramId != StaticUtilities.StaticProgramIdInt )
            {
                valid = false;
                failMessage = "Invalid Card Number";
            }
        }

        public static void ValidateEmail(string email, ref bool valid, ref string failMessage)
        {
            if (string.IsNullOrEmpty(email))
            {
                valid = false;
                failMessage = "Email Address is Required";
                return;
            }

            var re = @"([a-zA-Z0-9\—\–\-\\_\\.]+)@([a-zA-Z0-9\—\–\-\\_\\.]+)\.([a-zA-Z0-9]+)$";
            var reg = new Regex(re);
            if (!string.IsNullOrEmpty(email) && !reg.IsMatch(email))
            {
                valid = false;
                failMessage = "Email Address is not formatted correctly";
            }
        }

        /// <summary>
        /// The password is required only when InputField has a Password entry with IsRequired set.
        /// Checks stop at the first failure, in this order: missing password, missing confirmation,
        /// mismatch, then the pattern. A non-required pair must still match, so "abc" with an empty
        /// confirmation fails as "Passwords must match", while both empty passes.
        /// </summary>
        public static void ValidatePassword(string password, string passwordConfirm, ref bool valid, ref string failMessage)
        {
            var isRequired = InputField!.ContainsKey(ReqType.Password) && InputField[ReqType.Password].IsRequired;
            if (isRequired && string.IsNullOrEmpty(password))
            {
                valid = false;
                failMessage = "Password is Required";
                return;
            }

            if (isRequired && string.IsNullOrEmpty(passwordConfirm))
            {
                valid = false;
                failMessage = "Confirm Password is Required";
                return;
            }

            if (password != passwordConfirm)
            {
                valid = false;
                failMessage = "Passwords must match";
                return;
            }
            if (!string.IsNullOrEmpty(password))
            {
                // MobilePasswordRegex must be assigned before a non-empty password is checked,
                // because Regex.IsMatch throws on a null pattern.
                var re = LoadedData.MobilePasswordRegex;
                if (!Regex.IsMatch(password, re))
                {
                    valid = false;
                    failMessage = "Password does not meet requirements";
                }
            }
        }

        public static void ValidateFirstName(string firstName, ref bool valid, ref string failMessage)
        {
            if (string.IsNullOrEmpty(firstName))
            {
                valid = false;
                failMessage = "First Name is Required";
                return;
            }

            // Allows only letters, em dash, en dash, hyphen and space, and ^ and $ make the
            // pattern cover the whole name. "Mary-Jane" passes, while "O'Neil" fails on the
            // apostrophe.
            var re = @"^([a-zA-Z\—\–\- ]+)$";
            var reg = new Regex(re);
            if (!string.IsNullOrEmpty(firstName) && !reg.IsMatch(firstName))
            {
                valid = false;
                failMessage = "First Name includes invalid characters";
            }
        }

        public static void ValidateLastName(string lastName, ref bool valid, ref string failMessage)
        {
            if (string.IsNullOrEmpty(lastName))
            {
                valid = false;
                failMessage = "Last Name is Required";
                return;
            }
            // The same rule as the first name plus the dot, so "St. John" passes.
            var re = @"^([a-zA-Z\—\–\-\. ]+)$";
            var reg = new Regex(re);
            if (!string.IsNullOrEmpty(lastName) && !reg.IsMatch(lastName))
            {
                valid = false;
                failMessage = "Last Name includes invalid characters";
            }
        }

        /// <summary>
        /// Month and day are first checked on their own. The calendar range check runs only if
        /// valid is still true afterwards, which keeps Convert.ToInt32 away from text the earlier
        /// checks rejected; a failure anywhere earlier in InputIsValid also skips this range check.
        /// </summary>
        public static void ValidateBirthDate(string birthDay, string birthMonth, ref bool valid, ref string failMessage)
        {
            ValidateBirthMonth(birthMonth, ref valid, ref failMessage);
            ValidateBirthDay(birthDay, ref valid, ref failMessage);
            if (valid && !string.IsNullOrEmpty(birthDay) && !string.IsNullOrEmpty(birthMonth))
            {
                var birthMonthNum = Convert.ToInt32(birthMonth);
                var birthDayNum = Convert.ToInt32(birthDay);
                if (birthDayNum < 1)
                {
                    valid = false;
                    failMessage = "Invalid Birth Day";
                    return;
                }

                // No year is collected, so February always allows 29: month 2 with day 29 passes
                // and day 30 fails.
                if (birthMonthNum == 2)
                {
                    // February
                    if (birthDayNum > 29)
                    {
                        valid = false;
                        failMessage = "Invalid Birth Day";
                        return;
                    }
                }
                else if (birthMonthNum == 1 || birthMonthNum == 3 || birthMonthNum == 5 || birthMonthNum == 7 ||
                         birthMonthNum == 8 || birthMonthNum == 10 || birthMonthNum == 12)
                {
                    if (birthDayNum > 31)
                    {
                        valid = false;
                        failMessage = "Invalid Birth Day";
                        return;
                    }
                }
                else
                {
                    // The remaining months, 4, 6, 9 and 11, stop at 30, so month 4 with day 31
                    // fails.
                    if (birthDayNum > 30)
                    {
                        valid = false;
                        failMessage = "Invalid Birth Day";
                    }
                }
            }
        }

        public static void ValidateBirthDay(string birthDay, ref bool valid, ref string failMessage)
        {
            // An empty day fails only when InputField is set and marks BirthDay required, and the
            // dictionary must then contain that key.
            if (string.IsNullOrEmpty(birthDay))
            {
                if (InputField != null && InputField[ReqType.BirthDay].IsRequired)
                {
                    valid = false;
                    failMessage = "Birth Day is Required";
                    return;
                }
            }
            else
            {
                // Neither this check nor the length check returns, so for "abc" both fire and the
                // later "Invalid Birth Day" message is the one kept.
                if (!StaticUtilities.IsNumeric(birthDay))
                {
                    valid = false;
                    failMessage = "Birth Day must be a Number";
                }

                if (birthDay.Length > 2)
                {
                    valid = false;
                    failMessage = "Invalid Birth Day";
                }
            }
        }

        public static void ValidateBirthMonth(string birthMonth, ref bool valid, ref string failMessage)
        {
            if (string.IsNullOrEmpty(birthMonth))
            {
                if (InputField != null && InputField[ReqType.BirthMonth].IsRequired)
                {
                    valid = false;
                    failMessage = "Birth Month is Required";
                    return;
                }
            }
            else
            {
                // Unlike the day check, a non-numeric month returns before Convert.ToInt32 runs.
                if (!StaticUtilities.IsNumeric(birthMonth))
                {
                    valid = false;
                    failMessage = "Birth Month must be a Number";
                    return;
                }

                // The range 1 to 12 is inclusive, so "0" and "13" fail.
                if (Convert.ToInt32(birthMonth) < 1 || Convert.ToInt32(birthMonth) > 12)
                {
                    valid = false;
                    failMessage = "Invalid Birth Month";
                }
            }
        }

        public static void ValidateGender(string gender, ref bool valid, ref string failMessage)
        {
        }

        public static void ValidateAddress(string address, ref bool valid, ref string failMessage)
        {
            // Uses the Address1 required flag and checks presence only, so any non-empty text
            // passes.
            if (InputField != null && InputField[ReqType.Address1].IsRequired && string.IsNullOrEmpty(address))
            {
                valid = false;
                failMessage = "Address is Required";
            }
        }

        public static void ValidateCity(string city, ref bool valid, ref string failMessage)
        {
            // The required check comes first. Then any non-empty value must follow the same
            // character rule as the last name, and an empty optional city skips the pattern.
            if (InputField != null && InputField[ReqType.City].IsRequired && string.IsNullOrEmpty(city))
            {
                valid = false;
                failMessage = "City is Required";
                return;
            }

            var re = @"^([a-zA-Z\—\–\-\. ]+)$";
            var reg = new Regex(re);
            if (!string.IsNullOrEmpty(city) && !reg.IsMatch(city))
            {
                valid = false;
                failMessage = "City includes invalid characters";
            }
        }

        public static void ValidateState(string state, ref bool valid, ref string failMessage)
        {
            if (InputField != null && InputField[ReqType.State].IsRequired && string.IsNullOrEmpty(state))
            {
                valid = false;
                failMessage = "State is Required";
                return;
            }

            // Non-empty values must be letters only and exactly two characters long. "N1" fails on
            // characters and "NYC" on length; case is not checked, so "ny" passes.
            if (!string.IsNullOrEmpty(state))
            {
                var regex = new Regex("^([a-zA-Z]+)$");
                if (!regex.IsMatch(state))
                {
                    valid = false;
                    failMessage = "State includes invalid characters";
                    return;
                }

                if (state.Length != 2)
                {
                    valid = false;
                    failMessage = "State abbreviation expected length of 2";
                    return;
                }
            }
        }

        public static void ValidateZipCode(string zipCode, ref bool valid, ref string failMessage)
        {
            if (InputField != null && InputField[ReqType.ZipCode].IsRequired && string.IsNullOrEmpty(zipCode))
            {
                valid = false;
                failMessage = "Zip Code is Required";
                return;
            }

            // Only the length is checked: "1234" fails, and so does "12345-6789" at ten
            // characters.
            if (!string.IsNullOrEmpty(zipCode))
            {
                if (zipCode.Length != 5)
                {
                    valid = false;
                    failMessage = "Zip Code expected length of 5";
                }
            }
        }
        /// <summary>
        /// Relies on the sweep app api to validate whether the number is valid.
        /// The api reports how many cards already use the phone number.
        /// </summary>
        /// <param name="phoneNumber">
        /// String , its the phone number submitting to sweep api 
        /// </param>
        /// <param name="valid">
        /// True or False :) </param>
        /// <param name="failMessage">
        /// Update this to complain </param>
        /// <param name="phoneUnchanged">
        /// True when the member keeps the phone number already on file </param>
        public static void ValidatePhoneNumber(string phoneNumber, ref bool valid, ref string failMessage
            , bool phoneUnchanged)
        {
            // An empty number does not return here, but clearing valid makes the lookup below
            // skip. The same happens when any earlier check in InputIsValid has already failed.
            if (string.IsNullOrEmpty(phoneNumber))
            {
                valid = false;
                failMessage = "Phone Number is Required";
            }

            if (valid)
            {
                // The lookup key is the number, a pipe, then the static program id string. Exactly
                // one row is expected; no rows and several rows both end in the support message.
                var dt = SharedClient.ValidateCustomerAlternateId(phoneNumber + "|" + StaticUtilities.StaticProgramIdString).GetAwaiter().GetResult();
                if (dt == null || dt.Rows.Count == 0)
                {
                    valid = false;
                    failMessage = "Unable to validate phone number, Contact Support";
                    return;
                }

                if (dt.Rows.Count > 1)
                {
                    valid = false;
                    failMessage = "Unable to validate phone number, Contact Support";
                    return;
                }

                var row = dt.Rows[0];
                var itIsUsed = true;
                // Only a cardNums value whose text is exactly "0" counts as unused. Any other
                // value, such as "2", marks the number as taken.
                if (row["cardNums"].ToString()! == "0")
                {
                    itIsUsed = false;
                }

                // A taken number is still accepted when phoneUnchanged is true, since it is then
                // the member's own number.
                if (itIsUsed && !phoneUnchanged)
                {
                    valid = false;
                    failMessage = "Phone Number already used by another member";
                }
            }
        }

        public static void ValidatePhoneNumberOldWay(string phoneNumber, ref bool valid, ref string failMessage)
        {
            // Instead of taking a flag, this compares against the number saved on the device under
            // UserPhoneNumber. It falls back to "-1" when nothing is saved, so any entered number
            // then differs and gets looked up.
            var currentUserPhone = "-1";
            var setting = App.DeviceSpecRepo.ReadDeviceSpecByKeyName("UserPhoneNumber");
            if (setting != null)
            {
                currentUserPhone = setting.KeyValue;
            }

            // The lookup runs only when the entered number differs from the saved one and valid is
            // still true. A number equal to the saved one passes without a call.
            if (phoneNumber != currentUserPhone & valid)
            {
                var dt = SharedClient.ValidateCustomerAlternateId(phoneNumber + "|" + StaticUtilities.StaticProgramIdString).GetAwaiter().GetResult();
                if (dt == null || dt.Rows.Count == 0)
                {
                    valid = false;
                    failMessage = "Unable to validate phone number, Contact Support";
                    return;
                }

                if (dt.Rows.Count > 1)
                {
                    valid = false;
                    failMessage = "Unable to validate phone number, Contact Support";
                    return;
                }

                var row = dt.Rows[0];
                var itIsUsed = true;
                if (row["cardNums"].ToString()! == "0")
                {
                    itIsUsed = false;
                }

                // Without a phoneUnchanged flag, any taken number fails here. The member's own
                // saved number never reaches this point because it matches the saved value above.
                if (itIsUsed)
                {
                    valid = false;
                    failMessage = "Phone Number already used by another member";
                }
            }
        }
    }
}
