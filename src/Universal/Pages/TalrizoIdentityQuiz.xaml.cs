/*
 * Runs a multiple-choice identity quiz on this page. The constructor starts GetFirstQuizTask on a
 * worker thread. That task builds a request from the stored user details, reads up to three
 * questions with five choices each into Questions, and records a velocity failure.
 * GetFirstQuizTaskCompleted then fills the labels on the main thread. ButtonClickedQuizSubmit
 * turns the checked radio buttons into answer ids and starts SubmitQuizAnswersTask, which posts
 * them and leaves a status in QuizSubmitResults. SubmitQuizAnswersTaskCompleted reads that status
 * to navigate on success, show an error, or redraw a follow-up question set that the task already
 * wrote into the same Questions slots.
 */
#nullable disable
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Universal.Events;
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;

namespace Universal.Pages;

public partial class TalrizoIdentityQuiz : ContentPage
{
    /// <summary>
    /// View model supplied by the constructor; after a successful quiz,
    /// SubmitQuizAnswersTaskCompleted navigates through it to its DestinationPage.
    /// </summary>
    readonly AgeVerifyVM VM;

    /// <summary>
    /// Evaluated on each access, so it is null whenever Shell.Current is not an AppShell.
    /// </summary>
    AppShell _currentShell => Shell.Current as AppShell;

    /// <summary>
    /// One quiz question as shown on screen: the prompt text, the question id sent back with the
    /// answer, and its five choices.
    /// </summary>
    private class QuestionDetails
    {
        public string Prompt { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// Parallel arrays of length five: answers[i] is the label text and answer_ids[i] is the id
        /// submitted when the i-th radio button of that question is checked. Both are filled from
        /// the same dictionary entry, so index i always pairs a text with its own id.
        /// </summary>
        public string[] answers = new string[5];
        public string[] answer_ids = new string[5];
    }


    /// <summary>
    /// Request id from the first quiz response; it is passed unchanged with every answer
    /// submission, including answers to follow-up sets.
    /// </summary>
    string RequestID = "";
    /// <summary>
    /// Question set id kept as a string; SubmitQuizAnswersTask parses it with Convert.ToInt64, and
    /// a follow-up set replaces it.
    /// </summary>
    string QuestionSetID = "";
    /// <summary>
    /// Answer ids picked for questions one to three. An empty second or third value means that
    /// question was hidden, and SubmitQuizAnswersTask leaves it out of the request.
    /// </summary>
    string FirstChoiceAnswer = "";
    string SecondChoiceAnswer = "";
    string ThirdChoiceAnswer = "";
    /// <summary>
    /// Up to three question slots, null until a response fills them; a slot is created only when
    /// its question id came back non-empty.
    /// </summary>
    QuestionDetails[] Questions = new QuestionDetails[3];
    /// <summary>
    /// Only ever set to "fail", and never reset on this page; GetFirstQuizTaskCompleted checks it
    /// before anything else.
    /// </summary>
    string VelocityStatus = "";
	/// <summary>
	/// Hand-off between the worker task and the main-thread completion: "authentication_success",
	/// "authentication_failure", "authentication_in_progress",
	/// "authentication_success_update_failure", or empty after a faulted task.
	/// </summary>
	string QuizSubmitResults = "";
	string[] Answers = new string[3];

    public TalrizoIdentityQuiz(AgeVerifyVM vm)
	{
        VM = vm;
        InitializeComponent();

        // Start task to get first quiz from Talrizo which will then call the step that populates the screen
        lblQuizLoading.IsVisible = true;
        // ContinueWith with no options runs whether the task succeeds or faults, so a failed fetch
        // still reaches GetFirstQuizTaskCompleted. There the unset fields send it to the error
        // branch.
        var taskGetFirstQuizTask = GetFirstQuizTask();
        taskGetFirstQuizTask.ContinueWith((t) =>
        {
            taskGetFirstQuizTask.Dispose();
            // The continuation runs on a thread-pool thread, and GetFirstQuizTaskCompleted changes
            // labels, so it is posted to the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                GetFirstQuizTaskCompleted();
            });
        });
    }

    /// <summary>
    /// Leaves the quiz and returns to age verification; it is also the path the hardware back
    /// button takes.
    /// </summary>
    void HandleCancel(object sender, EventArgs e)
    {
        StaticUtilities.GoToAgeVerification();
    }

    /// <summary>
    /// Returning true marks the back press as handled, so the default back navigation does not also
    /// run.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        HandleCancel(null, null);
        return true;
    }


    /// <summary>
    /// Called after task ends
    /// </summary>
    void GetFirstQuizTaskCompleted()
    {
        try
        {
            // A velocity failure wins even if questions were also loaded: the quiz is not shown
            // and only the error and skip label appear.
            if (VelocityStatus == "fail")
            {
                // Velocity failed, show skip
                lblQuizLoading.IsVisible = false;
                lblErrors.Text = "Too many quiz attempts,\nplease try again later.";
                lblErrors.IsVisible = true;
                lblSkip.IsVisible = true;
            }
            else if (!string.IsNullOrEmpty(RequestID) && !string.IsNullOrEmpty(QuestionSetID) && 
                     Questions[0] != null && !string.IsNullOrEmpty(Questions[0].Id))
            {
                // This branch runs only when a request id, a question set id and a first question
                // id were all stored, which GetFirstQuizTask does together when the response held
                // a question set.
                string leftMarginSpaces = "";
                // On iOS each answer label is prefixed with four spaces; the follow-up redraw in
                // SubmitQuizAnswersTaskCompleted uses two.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // Left align with Progress Bar
                    leftMarginSpaces = "    ";
                }

                // Populate the screen
                lblQuizLoading.IsVisible = false;

                Question1Prompt.Text = Questions[0].Prompt;
                Question1Prompt.IsVisible = true;
                vsQ1.IsVisible = true;
                lQ1Answer1.Text = leftMarginSpaces + Questions[0].answers[0];
                lQ1Answer2.Text = leftMarginSpaces + Questions[0].answers[1];
                lQ1Answer3.Text = leftMarginSpaces + Questions[0].answers[2];
                lQ1Answer4.Text = leftMarginSpaces + Questions[0].answers[3];
                lQ1Answer5.Text = leftMarginSpaces + Questions[0].answers[4];

                // The second and third blocks stay hidden when their slot is empty.
                // ButtonClickedQuizSubmit reads a hidden block as already answered, so a
                // one-question quiz can still be submitted.
                if (Questions[1] != null && !string.IsNullOrEmpty(Questions[1].Id))
                {
                    Question2Prompt.Text = Questions[1].Prompt;
                    Question2Prompt.IsVisible = true;
                    vsQ2.IsVisible = true;
                    lQ2Answer1.Text = leftMarginSpaces + Questions[1].answers[0];
                    lQ2Answer2.Text = leftMarginSpaces + Questions[1].answers[1];
                    lQ2Answer3.Text = leftMarginSpaces + Questions[1].answers[2];
                    lQ2Answer4.Text = leftMarginSpaces + Questions[1].answers[3];
                    lQ2Answer5.Text = leftMarginSpaces + Questions[1].answers[4];
                }

                if (Questions[2] != null && !string.IsNullOrEmpty(Questions[2].Id))
                {
                    Question3Prompt.Text = Questions[2].Prompt;
                    Question3Prompt.IsVisible = true;
                    vsQ3.IsVisible = true;
                    lQ3Answer1.Text = leftMarginSpaces + Questions[2].answers[0];
                    lQ3Answer2.Text = leftMarginSpaces + Questions[2].answers[1];
                    lQ3Answer3.Text = leftMarginSpaces + Questions[2].answers[2];
                    lQ3Answer4.Text = leftMarginSpaces + Questions[2].answers[3];
                    lQ3Answer5.Text = leftMarginSpaces + Questions[2].answers[4];
                }

                // Submit is enabled only here and on a follow-up redraw, so there is nothing to
                // submit before questions are on screen.
                btnSubmit.IsEnabled = true;
                btnSubmit.IsVisible = true;

                lblSkip.IsVisible = true;
                // Asks for a new layout pass, since several question blocks just changed
                // visibility and text length.
                this.InvalidateMeasure();
            }
            else
            {
                // Unexpected error or malformed results
                lblQuizLoading.IsVisible = false;
                lblErrors.Text = "Unexpected error occurred.\nPlease try again later.";
                lblErrors.IsVisible = true;
                lblSkip.IsVisible = true;
            }
        }
        catch (Exception ex)
        {
            // Unexpected error
            lblQuizLoading.IsVisible = false;
            // Any exception while filling the screen, such as a null answer text, ends with the
            // same generic message and the skip option.
            lblErrors.Text = "Unexpected error occurred.\nPlease try again later.";
            lblErrors.IsVisible = true;
            lblSkip.IsVisible = true;
        }
    }


    /// <summary>
    /// Gets the question set for the current step, which may not be the first question set.  That will grab all the
    /// questions if less than 3.
    /// </summary>
    async Task GetFirstQuizTask()
    {
        // The whole fetch runs on the thread pool. Page fields are written only after the response
        // has been fully parsed, and the UI is left to the continuation.
        await Task.Run(async () =>
        {
            // The user details read here supply both this request body and, after a successful
            // quiz, the record saved in SubmitQuizAnswersTask.
            var personalInformation = StaticUtilities.GetUserEAIVInformation();

            // Hyphens are stripped from the date of birth, so a hyphen-separated date becomes a
            // run of digits; the second street line is always empty and the country is fixed to
            // "US".
            LexisNexisInstantIdQandARequest iidqaBody = new LexisNexisInstantIdQandARequest
            {
                account_first_name = personalInformation.first_name,
                account_last_name = personalInformation.last_name,
                account_date_of_birth = personalInformation.dob.Replace("-", ""),
                account_address_street1 = personalInformation.address,
                account_address_street2 = "",
                account_address_city = personalInformation.city,
                account_address_state = personalInformation.state,
                account_address_zip = personalInformation.zip,
                account_address_country = "US",
                account_email = personalInformation.email,
                account_telephone = personalInformation.phone
            };

            string requestId = "";
            string questionSetId = "";
            string questionId1 = "";
            string question1 = "";
            string questionId2 = "";
            string question2 = "";
            string questionId3 = "";
            string question3 = "";
            var questionSet1Choices = new Dictionary<string, string>();
            var questionSet2Choices = new Dictionary<string, string>();
            var questionSet3Choices = new Dictionary<string, string>();
            // Starts as "pass" and can only move to "fail"; it reaches the VelocityStatus field
            // only when it is "fail".
            string velocityStatus = "pass";

            // The environment is chosen by substring: if the secure API base URL contains any of
            // three development or QA host fragments, the sandbox call is used, otherwise the
            // production one.
            if (SharedClient._secureWebApiUrl.Contains("dev-api.example") ||
                SharedClient._secureWebApiUrl.Contains("dev-secure.example") || 
                SharedClient._secureWebApiUrl.Contains("qa-api.example"))
            {
                // Sandbox
                var sandBoxResponse = await SharedLexisNexisClient.InstantIdQuizVersionOneSandbox(iidqaBody).ConfigureAwait(false);
                if (sandBoxResponse != null)
                {
                    requestId = sandBoxResponse.request_id;

                    // Each product in the vendor response is either a velocity check, which only
                    // sets the flag, or the question product; products of any other type are
                    // ignored.
                    foreach (var product in sandBoxResponse.integration_hub_results._5dv3b3g5Authquiz.Authentication.tps_vendor_raw_response.Products)
                    {
                        if (product.ProductType == "Velocity")
                        {
                            if (product.ProductStatus == "fail")
                            {
                                velocityStatus = "fail";
                            }

                        }
                        else if (product.ProductType == "IIDQA")
                        {
                            // If more than one question product appeared, the later one would
                            // overwrite this id while its choices were added to the same
                            // dictionaries.
                            questionSetId = product.QuestionSet.QuestionSetId.ToString();

                            // Only indexes 0, 1 and 2 have cases, so a fourth or later question
                            // falls through the switch without being stored.
                            for (int j = 0; j < product.QuestionSet.Questions.Count; j++)
                            {
                                switch (j)
                                {
                                    // Right now we are allowing for 3 Questions in a Question Set
                                    // We are just going to assume that there will never be more.
                                    case 0:
                                        {
                                            questionId1 = product.QuestionSet.Questions[j].QuestionId;
                                            question1 = product.QuestionSet.Questions[j].Text.Statement;
                                            foreach (ModelsQuiz.Choice choice in product.QuestionSet.Questions[j].Choices)
                                            {
                                                // Dictionary.Add throws on a repeated ChoiceId. The
                                                // task then faults and the page shows the generic
                                                // error.
                                                questionSet1Choices.Add(choice.ChoiceId, choice.Text.Statement);
                                            }

                                            break;
                                        }
                                    case 1:
                                        {
                                            questionId2 = product.QuestionSet.Questions[j].QuestionId;
                                            question2 = product.QuestionSet.Questions[j].Text.Statement;
                                            foreach (ModelsQuiz.Choice choice in product.QuestionSet.Questions[j].Choices)
                                            {
                                                questionSet2Choices.Add(choice.ChoiceId, choice.Text.Statement);
                                            }

                                            break;
                                        }
                                    case 2:
                                        {
                                            questionId3 = product.QuestionSet.Questions[j].QuestionId;
                                            question3 = product.QuestionSet.Questions[j].Text.Statement;
                                            foreach (ModelsQuiz.Choice choice in product.QuestionSet.Questions[j].Choices)
                                            {
                                                questionSet3Choices.Add(choice.ChoiceId, choice.Text.Statement);
                                            }

                                            break;
                                        }
                                }
                            }
                        }
                    }
                    
                    // We need to cover 1, 2 or 3 questions.
                    // Our Web Api should have covered a scenario of returning 0 questions.
                    if (!string.IsNullOrEmpty(questionSetId))
                    {
                        // The stored fields change only when a question set id was found;
                        // otherwise they stay empty and the completion shows the unexpected-error
                        // text.
                        RequestID = requestId;
                        QuestionSetID = questionSetId;
                        
                        Questions[0] = new QuestionDetails();
                        Questions[0].Id = questionId1;
                        Questions[0].Prompt = question1;
                        // ElementAt(i) takes the i-th entry in the dictionary's enumeration and
                        // throws if it has fewer than five entries, so each question must supply
                        // at least five choices. A sixth or later choice is never shown.
                        for (int i = 0; i < 5; i++)
                        {
                            Questions[0].answers[i] = questionSet1Choices.ElementAt(i).Value;
                            Questions[0].answer_ids[i] = questionSet1Choices.ElementAt(i).Key;
                        }

                        // A missing second or third question leaves its slot null, which keeps its
                        // block hidden on screen and out of the submitted answers.
                        if (!string.IsNullOrEmpty(questionId2))
                        {
                            Questions[1] = new QuestionDetails();
                            Questions[1].Id = questionId2;
                            Questions[1].Prompt = question2;
                            for (int i = 0; i < 5; i++)
                            {
                                Questions[1].answers[i] = questionSet2Choices.ElementAt(i).Value;
                                Questions[1].answer_ids[i] = questionSet2Choices.ElementAt(i).Key;
                            }
                        }

                        if (!string.IsNullOrEmpty(questionId3))
                        {
                            Questions[2] = new QuestionDetails();
                            Questions[2].Id = questionId3;
                            Questions[2].Prompt = question3;
                            for (int i = 0; i < 5; i++)
                            {
                                Questions[2].answers[i] = questionSet3Choices.ElementAt(i).Value;
                                Questions[2].answer_ids[i] = questionSet3Choices.ElementAt(i).Key;
                            }
                        }
                    }
                    
                    // The velocity flag is copied separately from the questions, so it is recorded
                    // even when no question set came back.
                    if (velocityStatus == "fail")
                    {
                        VelocityStatus = "fail";
                    }
                }


            }
            else
            {
                // Production
                var apiTalrizoResponse = await SharedLexisNexisClient.InstantIdQuizVersionOneProduction(iidqaBody).ConfigureAwait(false);

                // Production path: the same parsing as the sandbox branch, reading products from a
                // differently named integration result property of the production response model.
                if (apiTalrizoResponse != null)
                {
                    requestId = apiTalrizoResponse.request_id;

                    foreach (var product in apiTalrizoResponse.integration_hub_results._6x1vt4mkauthquiz.Authentication.tps_vendor_raw_response.Products)
                    {
                        if (product.ProductType == "Velocity")
                        {
                            if (product.ProductStatus == "fail")
                            {
                                velocityStatus = "fail";
                            }

                        }
                        else if (product.ProductType == "IIDQA")
                        {
                            questionSetId = product.QuestionSet.QuestionSetId.ToString();

                            for (int j = 0; j < product.QuestionSet.Questions.Count; j++)
                            {
                                switch (j)
                                {
                                    // Right now we are allowing for 3 Questions in a Question Set.
                                    case 0:
                                        {
                                            questionId1 = product.QuestionSet.Questions[j].QuestionId;
                                            question1 = product.QuestionSet.Questions[j].Text.Statement;
                                            foreach (var choice in product.QuestionSet.Questions[j].Choices)
                                            {
                                                questionSet1Choices.Add(choice.ChoiceId, choice.Text.Statement);
                                            }

                                            break;
                                        }
                                    case 1:
                                        {
                                            questionId2 = product.QuestionSet.Questions[j].QuestionId;
                                            question2 = product.QuestionSet.Questions[j].Text.Statement;
                                            foreach (var choice in product.QuestionSet.Questions[j].Choices)
                                            {
                                                questionSet2Choices.Add(choice.ChoiceId, choice.Text.Statement);
                                            }

                                            break;
                                        }
                                    case 2:
                                        {
                                            questionId3 = product.QuestionSet.Questions[j].QuestionId;
                                            question3 = product.QuestionSet.Questions[j].Text.Statement;
                                            foreach (var choice in product.QuestionSet.Questions[j].Choices)
                                            {
                                                questionSet3Choices.Add(choice.ChoiceId, choice.Text.Statement);
                                            }

                                            break;
                                        }
                                }
                            }
                        }
                    }

                    // We need to cover 1, 2 or 3 questions.
                    // Our Web Api should have covered a scenario of returning 0 questions.
                    if (!string.IsNullOrEmpty(questionSetId))
                    {
                        RequestID = requestId;
                        QuestionSetID = questionSetId;

                        Questions[0] = new QuestionDetails();
                        Questions[0].Id = questionId1;
                        Questions[0].Prompt = question1;
                        for (int i = 0; i < 5; i++)
                        {
                            Questions[0].answers[i] = questionSet1Choices.ElementAt(i).Value;
                            Questions[0].answer_ids[i] = questionSet1Choices.ElementAt(i).Key;
                        }

                        if (!string.IsNullOrEmpty(questionId2))
                        {
                            Questions[1] = new QuestionDetails();
                            Questions[1].Id = questionId2;
                            Questions[1].Prompt = question2;
                            for (int i = 0; i < 5; i++)
                            {
                                Questions[1].answers[i] = questionSet2Choices.ElementAt(i).Value;
                                Questions[1].answer_ids[i] = questionSet2Choices.ElementAt(i).Key;
                            }
                        }

                        if (!string.IsNullOrEmpty(questionId3))
                        {
                            Questions[2] = new QuestionDetails();
                            Questions[2].Id = questionId3;
                            Questions[2].Prompt = question3;
                            for (int i = 0; i < 5; i++)
                            {
                                Questions[2].answers[i] = questionSet3Choices.ElementAt(i).Value;
                                Questions[2].answer_ids[i] = questionSet3Choices.ElementAt(i).Key;
                            }
                        }
                    }

                    if (velocityStatus == "fail")
                    {
                        VelocityStatus = "fail";
                    }
                }
                
            }

        });
    }


    /// <summary>
    /// Validates that every visible question has a checked answer, maps each checked radio button
    /// to its answer id, and starts the submission.
    /// </summary>
    void ButtonClickedQuizSubmit(object sender, EventArgs e)
    {
        QuizSubmitResults = "";

        // Find out if all questions have been answered.  Will have 1 to 3 questions.
        bool Question1Answered = false;
        bool Question2Answered = false;
        bool Question3Answered = false;
        if (Q1Answer1.IsChecked || Q1Answer2.IsChecked || Q1Answer3.IsChecked || Q1Answer4.IsChecked || Q1Answer5.IsChecked)
        {
            Question1Answered = true;
        }

        if (Q2Answer1.IsChecked || Q2Answer2.IsChecked || Q2Answer3.IsChecked || Q2Answer4.IsChecked || Q2Answer5.IsChecked)
        {
            Question2Answered = true;
        }

        if (Q3Answer1.IsChecked || Q3Answer2.IsChecked || Q3Answer3.IsChecked || Q3Answer4.IsChecked || Q3Answer5.IsChecked)
        {
            Question3Answered = true;
        }

        // If fewer than three Questions, we will save as true overrides
        if (!vsQ2.IsVisible)
        {
            Question2Answered = true;
        }

        if (!vsQ3.IsVisible)
        {
            Question3Answered = true;
        }

        // Example: with one question shown and Q1Answer3 checked, question one counts as answered
        // and two and three are forced true by the hidden-block rule, so the answers are
        // submitted. With nothing checked the error text is shown and nothing is sent.
        if (!Question1Answered || !Question2Answered || !Question3Answered)
        {
            lblErrors.Text = "Please select one answer\nfor each question set";
            lblErrors.IsVisible = true;
        }
        else
        {
            // We are submitting the selected Answers
            // Only answer ids go on the wire, not answers
            // Because iidqa has a crazy amount of free text.
            FirstChoiceAnswer = "";
            SecondChoiceAnswer = "";
            ThirdChoiceAnswer = "";

            // Radio button k of a question maps to answer_ids[k-1]. The checks run in order, so if
            // more than one were checked the highest index would be kept.
            if (Q1Answer1.IsChecked)
            {
                FirstChoiceAnswer = Questions[0].answer_ids[0];
            }

            if (Q1Answer2.IsChecked)
            {
                FirstChoiceAnswer = Questions[0].answer_ids[1];
            }

            if (Q1Answer3.IsChecked)
            {
                FirstChoiceAnswer = Questions[0].answer_ids[2];
            }

            if (Q1Answer4.IsChecked)
            {
                FirstChoiceAnswer = Questions[0].answer_ids[3];
            }

            if (Q1Answer5.IsChecked)
            {
                FirstChoiceAnswer = Questions[0].answer_ids[4];
            }

            // Only visible blocks are read, so a hidden question's answer stays empty and
            // SubmitQuizAnswersTask drops it from the request.
            if (vsQ2.IsVisible)
            {
                if (Q2Answer1.IsChecked)
                {
                    SecondChoiceAnswer = Questions[1].answer_ids[0];
                }

                if (Q2Answer2.IsChecked)
                {
                    SecondChoiceAnswer = Questions[1].answer_ids[1];
                }

                if (Q2Answer3.IsChecked)
                {
                    SecondChoiceAnswer = Questions[1].answer_ids[2];
                }

                if (Q2Answer4.IsChecked)
                {
                    SecondChoiceAnswer = Questions[1].answer_ids[3];
                }

                if (Q2Answer5.IsChecked)
                {
                    SecondChoiceAnswer = Questions[1].answer_ids[4];
                }
            }

            if (vsQ3.IsVisible)
            {
                if (Q3Answer1.IsChecked)
                {
                    ThirdChoiceAnswer = Questions[2].answer_ids[0];
                }

                if (Q3Answer2.IsChecked)
                {
                    ThirdChoiceAnswer = Questions[2].answer_ids[1];
                }


                if (Q3Answer3.IsChecked)
                {
                    ThirdChoiceAnswer = Questions[2].answer_ids[2];
                }


                if (Q3Answer4.IsChecked)
                {
                    ThirdChoiceAnswer = Questions[2].answer_ids[3];
                }


                if (Q3Answer5.IsChecked)
                {
                    ThirdChoiceAnswer = Questions[2].answer_ids[4];
                }
            }

            // Submit Answers
            btnSubmit.IsEnabled = false;
            lblErrors.Text = "";
            lblErrors.IsVisible = false;

            lblQuizLoading.IsVisible = true; 
            // Submit stays disabled from here on, and only a follow-up question set re-enables it.
            var taskSubmitQuizAnswersTask = SubmitQuizAnswersTask();
            taskSubmitQuizAnswersTask.ContinueWith((t) =>
            {
                // A faulted submission clears the status. SubmitQuizAnswersTaskCompleted then
                // treats the empty value as unexpected, throws, and shows the generic error.
                if (t.IsFaulted)
                {
                    // Not verified: the answers or the status did not go through
                    QuizSubmitResults = "";
                }
                taskSubmitQuizAnswersTask.Dispose();
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    SubmitQuizAnswersTaskCompleted();
                });
            });
        }
    }


	/// <summary>
	/// Submits the Answers to the Quiz
	/// </summary>
	async Task SubmitQuizAnswersTask()
	{

		// Builds the answer payload, posts it, and acts on the returned status on a worker thread:
		// it saves the record on success or loads the next question set when more answers are
		// needed.
		await Task.Run(async () =>
		{
            LexisNexisInstantIdQandARequestAnswers iidqaBody = new LexisNexisInstantIdQandARequestAnswers();
            IidqaAnswers Answers = new IidqaAnswers();
            // Convert.ToInt64 throws on a value that is not numeric, which faults the task and
            // leads to the generic error on screen.
            Answers.QuestionSetId = Convert.ToInt64(QuestionSetID);
            // Each answered question becomes one Question entry holding a single Choice whose
            // Answer is the chosen answer id; question one is always included.
            List<Question> questionList = new List<Question>();
            Question question1 = new Question();
            question1.QuestionId = Convert.ToInt64(Questions[0].Id);
            List<Choice> choiceList1 = new List<Choice>();
            Choice choice1 = new Choice();
            choice1.Answer = FirstChoiceAnswer;
            choiceList1.Add(choice1);
            question1.Choices = choiceList1;
            questionList.Add(question1);
            if (!string.IsNullOrEmpty(SecondChoiceAnswer))
            {
                Question question2 = new Question();
                question2.QuestionId = Convert.ToInt64(Questions[1].Id);
                List<Choice> choiceList2 = new List<Choice>();
                Choice choice2 = new Choice();
                choice2.Answer = SecondChoiceAnswer;
                choiceList2.Add(choice2);
                question2.Choices = choiceList2;
                questionList.Add(question2);
            }
            if (!string.IsNullOrEmpty(ThirdChoiceAnswer))
            {
                Question question3 = new Question();
                question3.QuestionId = Convert.ToInt64(Questions[2].Id); 
                List<Choice> choiceList3 = new List<Choice>();
                Choice choice3 = new Choice();
                choice3.Answer = ThirdChoiceAnswer;
                choiceList3.Add(choice3);
                question3.Choices = choiceList3;
                questionList.Add(question3);
            }
            Answers.Questions = questionList;
            iidqaBody.IidqaAnswers = Answers;

            // Non-production hosts use the sandbox
            bool UseProduction = true;
            // Uses the same host-fragment rule as the first quiz, passed to the client as a flag
            // instead of two separate calls.
            if (SharedClient._secureWebApiUrl.Contains("dev-api.example") ||
                SharedClient._secureWebApiUrl.Contains("dev-secure.example") ||
                SharedClient._secureWebApiUrl.Contains("qa-api.example"))
            {
                UseProduction = false;
            }
            var apiResults = await SharedLexisNexisClient.InstantIdQuizAnswers(iidqaBody, RequestID, UseProduction).ConfigureAwait(false);
            // The status is written before any follow-up work, so the main-thread completion sees
            // it whether or not the later steps succeed.
            QuizSubmitResults = apiResults.auth_status;

            if (QuizSubmitResults == "authentication_success")
            {
                // Save it to the Talrizo EAIV table
                TalrizoEAIVCust cust = StaticUtilities.GetUserEAIVInformation();
                // Status 3 matches the "UserEAIVStatus" value written to device specs below once
                // the save succeeds.
                cust.eaiv_status = 3;
                cust.channel = "MOBILE";
                cust.insert_user = "MobileClient";
                cust.last_modified_user = "MobileClient";
                cust.account_id = StaticUtilities.StaticAccountIdInt;
                cust.dob = cust.dob.StandardizeYYYYMMDD();

                var updateResult = await SharedClient.UpdateTalrizoEAIVCustByModel(cust).ConfigureAwait(false);

                // A negative result from the update call counts as a failed save. FailedSubmission
                // is posted to the main thread, and the completion does nothing for this status,
                // so that error stays on screen.
                if (updateResult < 0)
                {
                    // Web Service update for EAIV table failed (maybe illegal character in name/address?)
                    QuizSubmitResults = "authentication_success_update_failure";
                    MainThread.BeginInvokeOnMainThread(FailedSubmission);
                }
                else
                {
                    // Update Device Spec entries
                    App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVStatus", "3");
                    App.DeviceSpecRepo.UpSertDeviceSpec("AlcoholAgeVerified", "YES");

                    // Analytics Tracking
                    StaticUtilities.RegisterDigitalDataEvent("EAIV VERIFIED", _currentShell);

                    // In case these are celebratory landing placements we can go call the service now
                    WeakReferenceMessenger.Default.Send(new AgeVerifiedMessage());
                }
            }
            else if (QuizSubmitResults == "authentication_in_progress") // send a new quiz
            {
                // The service wants more answers: the follow-up question set is parsed into the
                // existing slots, and the completion redraws the page from them.
                string question1Id = "";
                string question2Id = "";
                string question1Text = "";
                string question2Text = "";
                var questionSet1Choices = new Dictionary<string, string>();
                var questionSet2Choices = new Dictionary<string, string>();
                // Only the question set id is replaced; RequestID from the first quiz is kept for
                // the next submission.
                QuestionSetID = apiResults.IidqaQuestionSet.QuestionSetId.ToString();
                // All existing slots are blanked in place. That leaves the third slot with an
                // empty Id, so the redraw keeps it hidden, and the second slot keeps an empty Id
                // unless the follow-up set refills it.
                for (int i = 0; i < 3; i++)
                {
                    if (Questions[i] != null)
                    {
                        Questions[i].Prompt = "";
                        Questions[i].Id = "";
                        for (int j = 0; j < 5; j++)
                        {
                            Questions[i].answers[j] = "";
                            Questions[i].answer_ids[j] = "";
                        }
                    }
                }

                // Earlier picks are cleared so that answers to the old set cannot be sent with the
                // new question set id.
                FirstChoiceAnswer = "";
                SecondChoiceAnswer = "";
                ThirdChoiceAnswer = "";
                // The follow-up set has cases only for indexes 0 and 1, so a third or later
                // question is not stored.
                for (int j = 0; j < apiResults.IidqaQuestionSet.Questions.Count; j++)
                {
                    switch (j)
                    {
                        // Right now we are allowing for 2 Questions in a follow-up Question Set
                        case 0:
                            {
                                question1Id = apiResults.IidqaQuestionSet.Questions[j].QuestionId;
                                question1Text = apiResults.IidqaQuestionSet.Questions[j].Text.Statement;
                                foreach (ModelsQuiz.Choice choice in apiResults.IidqaQuestionSet.Questions[j].Choices)
                                {
                                    questionSet1Choices.Add(choice.ChoiceId, choice.Text.Statement);
                                }

                                break;
                            }
                        case 1:
                            {
                                question2Id = apiResults.IidqaQuestionSet.Questions[j].QuestionId;
                                question2Text = apiResults.IidqaQuestionSet.Questions[j].Text.Statement;
                                foreach (ModelsQuiz.Choice choice in apiResults.IidqaQuestionSet.Questions[j].Choices)
                                {
                                    questionSet2Choices.Add(choice.ChoiceId, choice.Text.Statement);
                                }
                                break;
                            }
                    }
                }

                if (!string.IsNullOrEmpty(QuestionSetID))
                {
                    // The new questions are written into the Question objects already in the slots
                    // rather than into new ones.
                    Questions[0].Id = question1Id;
                    Questions[0].Prompt = question1Text;
                    for (int i = 0; i < 5; i++)
                    {
                        Questions[0].answers[i] = questionSet1Choices.ElementAt(i).Value;
                        Questions[0].answer_ids[i] = questionSet1Choices.ElementAt(i).Key;
                    }

                    if (!string.IsNullOrEmpty(question2Id))
                    {
                        Questions[1].Id = question2Id;
                        Questions[1].Prompt = question2Text;
                        for (int i = 0; i < 5; i++)
                        {
                            Questions[1].answers[i] = questionSet2Choices.ElementAt(i).Value;
                            Questions[1].answer_ids[i] = questionSet2Choices.ElementAt(i).Key;
                        }
                    }

                }
            }
		});
	}

    /// <summary>
    /// Clears every radio button so that picks from the previous question set do not carry over
    /// into the follow-up set.
    /// </summary>
    void UncheckAllRadioButtons()
    {
        Q1Answer1.IsChecked = false;
        Q1Answer2.IsChecked = false;
        Q1Answer3.IsChecked = false;
        Q1Answer4.IsChecked = false;
        Q1Answer5.IsChecked = false;

        Q2Answer1.IsChecked = false;
        Q2Answer2.IsChecked = false;
        Q2Answer3.IsChecked = false;
        Q2Answer4.IsChecked = false;
        Q2Answer5.IsChecked = false;

        Q3Answer1.IsChecked = false;
        Q3Answer2.IsChecked = false;
        Q3Answer3.IsChecked = false;
        Q3Answer4.IsChecked = false;
        Q3Answer5.IsChecked = false;
    }

    /// <summary>
    /// The async void body is wrapped in try/catch, so a failure in navigation or redraw ends in
    /// the on-screen error rather than escaping the handler.
    /// </summary>
    async void SubmitQuizAnswersTaskCompleted()
    {
        try
        {
            string leftMarginSpaces = "";
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // Left align with Progress Bar
                leftMarginSpaces = "  ";
            }
            // On success the navigation stack is cleared before going to the view model's
            // destination page, so the quiz cannot be reached again with back.
            if (QuizSubmitResults == "authentication_success")
            {
                WeakReferenceMessenger.Default.Send(new AgeVerifiedMessage());
                _currentShell.ClearNavigationStack();
                await VM.NavigateAsync(VM.DestinationPage);
            }
            else if (QuizSubmitResults == "authentication_failure")
            {
                // Failure, show the error
                btnSubmit.IsVisible = false;
                // On failure the submit button is hidden and the skip label left as it was, so the
                // user can only skip or cancel.
                lblErrors.Text = "Unable to verify identity\nwith information provided.";
                lblErrors.IsVisible = true;
                lblQuizLoading.IsVisible = false;
            }
            else if (QuizSubmitResults == "authentication_in_progress")
            {
                // Have another Question set, populate it and send back to the user
                UncheckAllRadioButtons();
                // Every question block is reset before redrawing: only block one is forced
                // visible, and blocks two and three reappear only if the follow-up set refilled
                // them.
                Question1Prompt.Text = "";
                vsQ1.IsVisible = true;
                Question2Prompt.Text = "";
                vsQ2.IsVisible = false;
                Question3Prompt.Text = "";
                vsQ3.IsVisible = false;
                lblErrors.Text = "";
                lblErrors.IsVisible = false;
                lblQuizLoading.IsVisible = false;

                Question1Prompt.Text = Questions[0].Prompt;
                vsQ1.IsVisible = true;
                lQ1Answer1.Text = leftMarginSpaces + Questions[0].answers[0];
                lQ1Answer2.Text = leftMarginSpaces + Questions[0].answers[1];
                lQ1Answer3.Text = leftMarginSpaces + Questions[0].answers[2];
                lQ1Answer4.Text = leftMarginSpaces + Questions[0].answers[3];
                lQ1Answer5.Text = leftMarginSpaces + Questions[0].answers[4];


                // The second block shows only when the follow-up set supplied a second question
                // id; the third block stays hidden, since follow-up sets hold at most two
                // questions.
                if (Questions[1] != null && !string.IsNullOrEmpty(Questions[1].Id))
                {
                    Question2Prompt.Text = Questions[1].Prompt;
                    vsQ2.IsVisible = true;
                    lQ2Answer1.Text = leftMarginSpaces + Questions[1].answers[0];
                    lQ2Answer2.Text = leftMarginSpaces + Questions[1].answers[1];
                    lQ2Answer3.Text = leftMarginSpaces + Questions[1].answers[2];
                    lQ2Answer4.Text = leftMarginSpaces + Questions[1].answers[3];
                    lQ2Answer5.Text = leftMarginSpaces + Questions[1].answers[4];
                }

                btnSubmit.IsEnabled = true;
                btnSubmit.IsVisible = true;
                lblSkip.IsVisible = true;
                this.InvalidateMeasure();
            }
            else if (QuizSubmitResults == "authentication_success_update_failure")
            {
                // Failure -- noop
            }
            else
            {
                // Any other status, including the empty value left by a faulted task, goes to the
                // catch block below.
                throw new Exception("Unexpected results");
            }
        }
        catch (Exception ex)
        {
            // The button stays visible but disabled, so the error is final for this page and the
            // user has to leave it.
            btnSubmit.IsEnabled = false;
            btnSubmit.IsVisible = true;
            lblErrors.Text = "Unexpected error occurred.\nPlease try again later.";
            lblErrors.IsVisible = true;
            lblQuizLoading.IsVisible = false;
        }
    }


    /// <summary>
    /// Runs on the main thread after a correct quiz whose record could not be saved; it disables
    /// submit and shows the generic error.
    /// </summary>
    void FailedSubmission()
    {
        btnSubmit.IsEnabled = false;
        lblErrors.Text = "Unexpected error occurred.\nPlease try again later.";
        lblErrors.IsVisible = true;
        lblQuizLoading.IsVisible = false;
    }



    /// <summary>
    /// Returns a sandbox root object holding only a request id; no integration results or products
    /// are set on it.
    /// </summary>
    ModelsQuiz.AuthQuizRootSandbox GenerateSampleQuestions()
    {

        return new ModelsQuiz.AuthQuizRootSandbox
        {
            request_id = "37"
        };
    }

    /// <summary>
    /// Builds a single question product in memory with three questions of five choices each, shaped
    /// like the list the parsing loops read.
    /// </summary>
    List<ModelsQuiz.Product> GenerateProducts()
    {
        var Products = new List<ModelsQuiz.Product>();
        Products.Add(new ModelsQuiz.Product
        {
            ProductType = "IIDQA",
            QuestionSet = new ModelsQuiz.QuestionSet
            {
                QuestionSetId = "2",
                Questions = new List<ModelsQuiz.Question>()
            }
        });

        // Ids come from one counter shared by questions and choices: question one is 17 with
        // choices 18 to 22, question two is 23 with choices 24 to 28, and question three is 29
        // with choices 30 to 34.
        int nextId = 17;
        try
        {
            Products[0].QuestionSet.Questions.Add(new ModelsQuiz.Question
            {
                QuestionId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "What is your name?"
                }
            });
            Products[0].QuestionSet.Questions[0].Choices = new List<ModelsQuiz.Choice>();
            Products[0].QuestionSet.Questions[0].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "George"
                }
            });
            Products[0].QuestionSet.Questions[0].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Bill"
                }
            });
            Products[0].QuestionSet.Questions[0].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Priscilla"
                }
            });
            Products[0].QuestionSet.Questions[0].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Hank"
                }
            });
            Products[0].QuestionSet.Questions[0].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Wesley, this is a really long response that should exist on multiple lines"
                }
            });

            Products[0].QuestionSet.Questions.Add(new ModelsQuiz.Question
            {
                QuestionId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "What is your color?"
                }
            });
            Products[0].QuestionSet.Questions[1].Choices = new List<ModelsQuiz.Choice>();
            Products[0].QuestionSet.Questions[1].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Aqua"
                }
            });
            Products[0].QuestionSet.Questions[1].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Gold"
                }
            });
            Products[0].QuestionSet.Questions[1].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Red"
                }
            });
            Products[0].QuestionSet.Questions[1].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Strawberry"
                }
            });
            Products[0].QuestionSet.Questions[1].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Lemon"
                }
            });
            Products[0].QuestionSet.Questions.Add(new ModelsQuiz.Question
            {
                QuestionId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "What is your subject?"
                }
            });
            Products[0].QuestionSet.Questions[2].Choices = new List<ModelsQuiz.Choice>();
            Products[0].QuestionSet.Questions[2].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Math"
                }
            });
            Products[0].QuestionSet.Questions[2].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "History"
                }
            });
            Products[0].QuestionSet.Questions[2].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Science"
                }
            });
            Products[0].QuestionSet.Questions[2].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Agriculture"
                }
            });
            Products[0].QuestionSet.Questions[2].Choices.Add(new ModelsQuiz.Choice
            {
                ChoiceId = $"{nextId++}",
                Text = new ModelsQuiz.Text
                {
                    Statement = "Architecture"
                }
            });
        }
        catch (Exception ex)
        {
            // Mocking a response - Don't worry about exceptions here
            StaticUtilities.DebugMessage(ex.Message);
        }

        return Products;
    }




    /// <summary>
    /// The tap gesture's parameter carries the x:Name of a radio button, so tapping an answer's
    /// text checks the button with that name.
    /// </summary>
    void RadioButtonLabelTapped(object sender, TappedEventArgs args)
    {
        try
        {
            // Without a parameter there is no button to look up; a name that matches no radio
            // button makes the cast or the IsChecked call throw, and the catch below ignores it.
            if (args.Parameter == null)
            {
                // Unexpected
                return;
            }
            ((RadioButton)FindByName(args.Parameter.ToString())).IsChecked = true;
        }
        catch (Exception ex)
        {
            // noop -- ignore unexpected errors
        }
    }
}
