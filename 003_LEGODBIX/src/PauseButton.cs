using UnityEngine;
using UnityEngine.UI;

public class PauseButton : MonoBehaviour
{
	public Text text;
	enum Mode
	{
		normal,
		slow,
		stop,
	}
	
	Mode _mode;
	float _timescale = 1f;
	
    /// <summary>
    /// Cycles normal, slow, stop, back to normal. The label names the next state.
    /// </summary>
    public void OnTap()
    {
		switch (_mode)
		{
			case Mode.normal:
			{
				_mode = Mode.slow;
				text.text = "Stop";
				// Saves the current scale so resume restores it. Slowing 1 gives 0.1.
				_timescale = Time.timeScale;
				Time.timeScale = _timescale / 10f;
				break;
			}
			
			case Mode.slow:
			{
				_mode = Mode.stop;
				text.text = "Resume";
				Time.timeScale = 0f;
				break;
			}

			case Mode.stop:
			{
				_mode = Mode.normal;
				text.text = "Slow";
				Time.timeScale = _timescale;
				break;
			}
		}
    }
}
