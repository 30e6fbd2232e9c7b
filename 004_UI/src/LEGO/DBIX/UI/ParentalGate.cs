/*
 * Shows a question built from two operands and a sign, and reports one Result through a callback.
 * Show resets the input field and creates a new ParentalGateModel. Each edit to the field is cut
 * down to digits, parsed, and checked once it has as many digits as the answer. A check locks the
 * field and back button, marks the background as right or wrong, then after CLOSE_DELAY hides the
 * gate and reports SUCCESS or WRONG_ANSWER. The back button hides the gate and reports
 * USER_CANCELLED.
 */
namespace LEGO.DBIX.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using LEGO.ModelSDK;
    using TMPro;
    using UnityEngine;
    using UnityEngine.Assertions;
    using UnityEngine.UI;

    public class ParentalGate : MonoBehaviour
    {
        [SerializeField] Button backButton = null;
        [SerializeField] TMP_InputField inputField = null;
        [SerializeField] TextMeshProUGUI problemText = null;
        [SerializeField] Image inputFieldBkg = null;
        [SerializeField] private Sprite _correctAnswerSprite;
        [SerializeField] private Sprite _wrongAnswerSprite;
        Action<Result> _resultCallback;
        /// <summary>
        /// Digits only; TrimInvalidCharacters removes every other character, such as a minus sign.
        /// </summary>
        readonly List<char> VALID_CHARACTERS = new List<char>() {
            '1',
            '2',
            '3',
            '4',
            '5',
            '6',
            '7',
            '8',
            '9',
            '0'
        };
        Result _result;
        ParentalGateModel _parentalGateModel;
        /// <summary>
        /// Set when the field is selected, so ProcessAnswer can close the on-screen keyboard.
        /// </summary>
        TouchScreenKeyboard _touchKeyboard = null;
        readonly float CLOSE_DELAY = 1f;

        void Awake()
        {
            inputField.onValueChanged.AddListener(OnInputFieldValueChanged);
            inputField.onSelect.AddListener(OnInputFieldSelected);
            inputField.shouldHideMobileInput = !DeviceInfo.IsAndroid11();
            inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
            backButton.onClick.AddListener(Back);
        }

        /// <summary>
        /// Must be called before any typing, because OnInputFieldValueChanged reads
        /// _parentalGateModel and only this method creates it. Show does not activate the
        /// GameObject itself.
        /// </summary>
        public void Show(Action<Result> resultCallback)
        {
            _resultCallback = resultCallback;
            inputField.interactable = true;
            backButton.interactable = true;
            inputField.text = "";
            inputFieldBkg.sprite = _correctAnswerSprite;
            _parentalGateModel = new ParentalGateModel();
            problemText.text = _parentalGateModel.LeftHandSide + " " + _parentalGateModel.Sign + " " + _parentalGateModel.RightHandSide;
        }

        void OnInputFieldSelected(string value)
        {
            _touchKeyboard = TouchScreenKeyboard.Open(
                "",
                TouchScreenKeyboardType.NumberPad, false, false, false, false);
        }

        void OnInputFieldValueChanged(string answerString)
        {
            // Input longer than the number of digits in MaximumValue is ignored; with a maximum of
            // 100, three characters are checked and a fourth is not. If stripping leaves nothing,
            // Convert.ToInt32 throws on the empty string and the error is only logged.
            if (!string.IsNullOrEmpty(answerString) && answerString.Length <= _parentalGateModel.MaximumValue.ToString().Length)
            {
                answerString = TrimInvalidCharacters();

                try
                {
                    int value = System.Convert.ToInt32(answerString);
                    ProcessAnswer(value);
                }
                catch (Exception exception)
                {
                    Debug.LogError(exception.StackTrace);
                }
            }
        }

        /// <summary>
        /// Rebuilds the text from the field itself rather than from the value passed in, and writes
        /// the stripped text back to the field.
        /// </summary>
        string TrimInvalidCharacters()
        {
            var trimmedText = "";
            var inputText = inputField.text;

            for (var i = 0; i < inputText.Length; ++i)
            {
                var charAtI = inputText[i];
                if (VALID_CHARACTERS.Contains(charAtI))
                {
                    trimmedText += charAtI;
                }
            }

            inputField.text = trimmedText;

            return trimmedText;
        }

        void ProcessAnswer(int answer)
        {
            // Compares the length of the parsed number, so leading zeros drop out: typing 07
            // counts as one digit.
            var answerString = answer.ToString();
           
            // No result is decided until the digit count matches the answer's. For an answer of
            // 42, typing 4 waits, and then 42 or 43 decides. Afterwards the field and back button
            // are locked, so each Show produces one result.
            if (answerString.Length == _parentalGateModel.Answer.ToString().Length)
            {
                inputField.interactable = false;

                if (_touchKeyboard != null)
                {
                    _touchKeyboard.active = false;
                    _touchKeyboard = null;
                }

                backButton.interactable = false;

                _result = Result.WRONG_ANSWER;

                if (answer == _parentalGateModel.Answer)
                {
                    _result = Result.SUCCESS;
                    inputFieldBkg.sprite = _correctAnswerSprite;
                }
                else
                {
                    inputFieldBkg.sprite = _wrongAnswerSprite;
                }

                StartCoroutine(WaitAndClose());
            }
        }

        /// <summary>
        /// The right or wrong background stays visible for CLOSE_DELAY seconds before the gate
        /// hides and the callback runs.
        /// </summary>
        IEnumerator WaitAndClose()
        {
            yield return new WaitForSeconds(CLOSE_DELAY);
            Toggle(false);

            if (_resultCallback != null)
            {
                _resultCallback(_result);
            }
        }

        public void Toggle(bool on)
        {
            gameObject.SetActive(on);
        }

        public void Back()
        {
            Toggle(false);

            if (_resultCallback != null)
            {
                _resultCallback(Result.USER_CANCELLED);
            }
        }
    }
}
