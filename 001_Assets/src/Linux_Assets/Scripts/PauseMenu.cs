/*
 * Runs the in-game pause menu. Pause freezes time and shows the menu. Update then drives selection
 * by hand from the Rewired players and the keyboard, and uses the event system only for its
 * current selection and for submit and cancel events. While paused, left and right on an options
 * row call SwitchOptions, which writes the new setting into Toolbox and refreshes that row's
 * label. On the controls screen, SelectPlayer and SelectMapping put Update into one of two waiting
 * modes that capture a player number or a key before normal navigation resumes, and Resume hides
 * the menu and restores time one frame later.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

/// <summary>
/// Expects an AudioManager and a CanvasGroup on the same object, and a child named "List" that also
/// has a CanvasGroup.
/// </summary>
public class PauseMenu : MonoBehaviour
{
    /// <summary>
    /// Kept disabled except while the menu is open; Update reads its current selection and sends
    /// submit and cancel events to it.
    /// </summary>
    public EventSystem event_system;
    public GameObject resume;
    public Text text_resume;
    public Text text_load_last;
    public Text text_restart;
    public Text text_options;
    public Text text_menu;
    public Text text_desktop;
    public Text text_options_title;
    public Text text_controls;
    public GameObject controls;
    public GameObject controls_panel;
    public Image controls_panel_image;
    /// <summary>
    /// Indexed by language in FillMoveList: 0 is the default and 1 to 6 follow DEU, ESP, FRA, POL,
    /// POR and RUS, so this array and the Sony one each need seven entries.
    /// </summary>
    public Sprite[] xbox_controls_panel_sprites;
    public Sprite[] sony_controls_panel_sprites;
    public Text text_sfx;
    public GameObject sfx;
    public GameObject sfx_panel;
    public Text text_music;
    public GameObject music;
    public GameObject music_panel;
    public Text text_fullscreen;
    public GameObject fullscreen;
    public GameObject fullscreen_panel;
    public Text text_resolution;
    public GameObject resolution;
    public GameObject resolution_panel;
    public Text text_gamma;
    public GameObject gamma;
    public GameObject gamma_panel;
    public Text text_hints;
    public GameObject hints;
    public GameObject hints_panel;
    public Text text_display;
    public GameObject display;
    public GameObject display_panel;
    public Text text_friendly_fire;
    public GameObject friendly_fire;
    public GameObject friendly_fire_panel;
    public Text text_shake;
    public GameObject shake;
    public GameObject shake_panel;
    public Text text_rumble;
    public GameObject rumble;
    public GameObject rumble_panel;
    public Text text_back;
    public Text text_load_last_confirm;
    public Text text_load_last_yes;
    public Text text_load_last_no;
    public Text text_restart_confirm;
    public Text text_restart_yes;
    public Text text_restart_no;
    public Text text_menu_confirm;
    public Text text_menu_yes;
    public Text text_menu_no;
    public Text text_desktop_confirm;
    public Text text_desktop_yes;
    public Text text_desktop_no;
    // INPUT MAPPING
    public Text text_input_mapping_title;
    public Text text_input_player1;
    public Text text_input_player2;
    public Text text_label_start;
    public Text text_input_start;
    public Text text_input2_start;
    public Text text_label_select;
    public Text text_input_select;
    public Text text_input2_select;
    public Text text_label_up;
    public Text text_input_up;
    public Text text_input2_up;
    public Text text_label_down;
    public Text text_input_down;
    public Text text_input2_down;
    public Text text_label_left;
    public Text text_input_left;
    public Text text_input2_left;
    public Text text_label_right;
    public Text text_input_right;
    public Text text_input2_right;
    public Text text_label_jump;
    public Text text_input_jump;
    public Text text_input2_jump;
    public Text text_label_grab;
    public Text text_input_grab;
    public Text text_input2_grab;
    public Text text_label_punch;
    public Text text_input_punch;
    public Text text_input2_punch;
    public Text text_label_kick;
    public Text text_input_kick;
    public Text text_input2_kick;
    public Text text_label_sample;
    public Text text_input_sample;
    public Text text_input2_sample;
    public Text text_label_dash;
    public Text text_input_dash;
    public Text text_input2_dash;
    public Text text_label_life;
    public Text text_input_life;
    public Text text_input2_life;
    public Text text_label_berserk;
    public Text text_input_berserk;
    public Text text_input2_berserk;
    public Text text_input_restore;
    /// <summary>
    /// Highlight bar that RefreshMapping moves to the selected mapping row.
    /// </summary>
    public RectTransform row_image;
    public Text text_input_mapping_back;
    /// <summary>
    /// Amount transition_time rises per real second; at 3, a reset to 0.5 reaches 1 again after
    /// about 0.17 s.
    /// </summary>
    public float transition_speed = 3;
    /// <summary>
    /// Repeat timer running from 0 up to 1. A held direction acts again only when it reaches 1, and
    /// each action pulls it back below 1.
    /// </summary>
    float transition_time;
    /// <summary>
    /// Real time of the previous Update; it is needed because Time.timeScale is 0 while paused.
    /// </summary>
    float last_time;
    /// <summary>
    /// Index into GameManager.rewired_players of the controller that opened the menu.
    /// </summary>
    int active_controller = 1;
    /// <summary>
    /// Mapping cell that shows "&lt; ? &gt;" while a key is awaited; selection returns to it
    /// afterwards.
    /// </summary>
    GameObject last_selected_object = null;
    /// <summary>
    /// Mapping column being edited: 0 for the first column, 1 for the second.
    /// </summary>
    int selected_map = 0;
    /// <summary>
    /// Non-empty while a key press is awaited, and then holds the action name passed to
    /// SelectMapping.
    /// </summary>
    string input_waiting = String.Empty;
    /// <summary>
    /// Non-zero while a player number is being chosen for a column; it cycles from 1 to 4.
    /// </summary>
    int player_waiting = 0;
    /// <summary>
    /// Column of the awaited key: 1 when the cell's parent is named "Vertical3", otherwise 0.
    /// </summary>
    int player_category_waiting;
    /// <summary>
    /// Player number read from that column's header, used to label the new binding.
    /// </summary>
    int player_input_waiting = 1;
    /// <summary>
    /// True once every direction is released. A press acts at once only while this is true;
    /// otherwise it waits for transition_time to reach 1.
    /// </summary>
    bool axis_up = true;
    /// <summary>
    /// Set by SetMapping so that the following Update does nothing.
    /// </summary>
    bool skip_next_frame = false;
    /// <summary>
    /// Volumes held as steps from 0 to 10, mirroring the Toolbox volumes as tenths.
    /// </summary>
    int music_volume = 10;
    int sound_volume = 10;
    AudioManager audio_manager;
    /// <summary>
    /// Labels are filled on the first Update that has a language, not in Start.
    /// </summary>
    bool initialized;

    void Start()
    {
        audio_manager = GetComponent<AudioManager>();
        initialized = false;
        // Kept off until Pause so the hidden menu ignores input.
        event_system.enabled = false;
        // Converts the 0..1 volume into steps by truncation, e.g. 0.5 becomes 5.
        music_volume = (int)(Toolbox.music_volume * 10);
        sound_volume = (int)(Toolbox.sound_volume * 10);
    }

    void Update()
    {
        // Nothing runs in the Menu scene or before a language is loaded, because every label reads
        // from Toolbox.language.
        if (GameManager.current_scene == "Menu" || Toolbox.language == null)
            return;
        if (!initialized)
        {
            initialized = true;
            InitTexts();
        }
        // Consumes the one frame flagged by SetMapping, so that frame does no menu handling at
        // all.
        if (skip_next_frame)
        {
            skip_next_frame = false;
            return;
        }
        // Player-number mode. Left and right cycle the number shown between arrows on the edited
        // column header, and a confirm button stores it; all navigation below is skipped.
        if (player_waiting != 0)
        {
            // Right counts from the stick beyond joystick_cap_menu, the Right button or the arrow
            // key.
            if (GameManager.rewired_players[active_controller].GetAxis("Horizontal") > Global.joystick_cap_menu || GameManager.rewired_players[active_controller].GetButton("Right") || Input.GetKey(KeyCode.RightArrow))
            {
                // Acts once per press; axis_up is set again only after everything is released.
                if (axis_up == true)
                {
                    axis_up = false;
                    transition_time = 0.5f;
                    // Wraps around: right from 4 gives 1, and left from 1 gives 4.
                    if (++player_waiting > 4)
                        player_waiting = 1;
                    if (selected_map == 0)
                        text_input_player1.text = "< " + Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting + " >";
                    else if (selected_map == 1)
                        text_input_player2.text = "< " + Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting + " >";
                    PlaySound(Soundbank.navigate_sound);
                }
            }
            else if (GameManager.rewired_players[active_controller].GetAxis("Horizontal") < -Global.joystick_cap_menu || GameManager.rewired_players[active_controller].GetButton("Left") || Input.GetKey(KeyCode.LeftArrow))
            {
                if (axis_up == true)
                {
                    axis_up = false;
                    if (--player_waiting < 1)
                        player_waiting = 4;
                    if (selected_map == 0)
                        text_input_player1.text = "< " + Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting + " >";
                    else if (selected_map == 1)
                        text_input_player2.text = "< " + Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting + " >";
                    PlaySound(Soundbank.navigate_sound);
                }
            }
            // Start, Jump, Punch or Return confirm the number.
            if (GameManager.rewired_players[active_controller].GetButtonDown("Start") || GameManager.rewired_players[active_controller].GetButtonDown("Jump") || GameManager.rewired_players[active_controller].GetButtonDown("Punch") || Input.GetKeyDown(KeyCode.Return))
            {
                // Assigns the chosen player number to the edited column through Remapping, then
                // the header is redrawn without its arrows.
                Remapping.SwitchKeyboard(selected_map, player_waiting);
                if (selected_map == 0)
                    text_input_player1.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting;
                else if (selected_map == 1)
                    text_input_player2.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + player_waiting;
                player_waiting = 0;
                // current_game_manager may be null here, so it is checked before being told that
                // the selections changed.
                if (GameManager.current_game_manager != null)
                    GameManager.current_game_manager.CheckPlayerSelections();
                PlaySound(Soundbank.submit_light_sound);
            }
            // A new press counts again only when both axes are inside the dead zone and no
            // direction button or arrow key is held.
            if (GameManager.rewired_players[active_controller].GetAxis("Horizontal") < Global.joystick_cap_menu && GameManager.rewired_players[active_controller].GetAxis("Horizontal") > -Global.joystick_cap_menu && GameManager.rewired_players[active_controller].GetAxis("Vertical") < Global.joystick_cap_menu && GameManager.rewired_players[active_controller].GetAxis("Vertical") > -Global.joystick_cap_menu
                                                                               && !GameManager.rewired_players[active_controller].GetButton("Up") && !GameManager.rewired_players[active_controller].GetButton("Down") && !GameManager.rewired_players[active_controller].GetButton("Left") && !GameManager.rewired_players[active_controller].GetButton("Right")
                                                                               && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow))
            {
                axis_up = true;
            }
            // Returning here also keeps the repeat timer from advancing while this mode is active.
            return;
        }
        else if (input_waiting != String.Empty)
        {
            if (Rewired.ReInput.controllers.Keyboard.PollForFirstKeyDown().keyboardKey != KeyCode.None)
            {
                SetMapping(Rewired.ReInput.controllers.Keyboard.PollForFirstKeyDown().keyboardKey.ToString());
            }
            return;
        }

        // Normal navigation runs only while something is selected. Submit and cancel go through
        // ExecuteEvents so that the selected button's own handlers run.
        if (event_system.currentSelectedGameObject != null)
        {
            if (GameManager.rewired_players[active_controller].GetButtonDown("Jump") || Input.GetKeyDown(KeyCode.Return))
            {
                ExecuteEvents.Execute(event_system.currentSelectedGameObject, new AxisEventData(EventSystem.current), ExecuteEvents.submitHandler);
            }
            else if (GameManager.rewired_players[active_controller].GetButtonDown("Grab") || Input.GetKeyDown(KeyCode.Escape))
            {
                ExecuteEvents.Execute(event_system.currentSelectedGameObject, new AxisEventData(EventSystem.current), ExecuteEvents.cancelHandler);
            }
            else
            {
                // Each direction moves to the Button's explicit navigation neighbour. It acts on a
                // fresh press (axis_up) or, while held, each time transition_time refills to 1.
                if (GameManager.rewired_players[active_controller].GetAxis("Vertical") < -Global.joystick_cap_menu || GameManager.rewired_players[active_controller].GetButton("Down")) // NAVIGATION DOWN
                {
                    if (transition_time == 1 || axis_up == true)
                    {
                        Button b = event_system.currentSelectedGameObject.GetComponent<Button>();
                        if (b != null)
                        {
                            if (b.navigation.selectOnDown != null)
                            {
                                b.navigation.selectOnDown.Select();
                                // Held repeat is armed only if the new item has a further
                                // neighbour in the same direction, so the timer is not restarted
                                // at the end of a list.
                                if (b.navigation.selectOnDown.navigation.selectOnDown != null)
                                {
                                    transition_time = 0.5f;
                                    axis_up = false;
                                }
                                // In survival the load-last entry is not interactable (see Pause),
                                // so landing on it moves one step further in the same direction.
                                if (GameManager.survival && event_system.currentSelectedGameObject == text_load_last.gameObject)
                                    text_load_last.GetComponent<Button>().navigation.selectOnDown.Select();
                            }
                        }
                    }
                }
                else if (GameManager.rewired_players[active_controller].GetAxis("Vertical") > Global.joystick_cap_menu || GameManager.rewired_players[active_controller].GetButton("Up")) // NAVIGATION UP
                {
                    if (transition_time == 1 || axis_up == true)
                    {
                        Button b = event_system.currentSelectedGameObject.GetComponent<Button>();
                        if (b != null)
                        {
                            if (b.navigation.selectOnUp != null)
                            {
                                b.navigation.selectOnUp.Select();
                                if (b.navigation.selectOnUp.navigation.selectOnUp != null)
                                {
                                    transition_time = 0.5f;
                                    axis_up = false;
                                }
                                if (GameManager.survival && event_system.currentSelectedGameObject == text_load_last.gameObject)
                                    text_load_last.GetComponent<Button>().navigation.selectOnUp.Select();
                            }
                        }
                    }
                }
                else if (GameManager.rewired_players[active_controller].GetAxis("Horizontal") > Global.joystick_cap_menu || GameManager.rewired_players[active_controller].GetButton("Right")) // NAVIGATION RIGHT
                {
                    // Left and right always arm the repeat timer, even when there is no further
                    // neighbour.
                    if (transition_time == 1 || axis_up == true)
                    {
                        Button b = event_system.currentSelectedGameObject.GetComponent<Button>();
                        if (b != null)
                        {
                            if (b.navigation.selectOnRight != null)
                            {
                                b.navigation.selectOnRight.Select();
                                transition_time = 0.5f;
                                axis_up = false;
                            }
                        }
                    }
                }
                else if (GameManager.rewired_players[active_controller].GetAxis("Horizontal") < -Global.joystick_cap_menu || GameManager.rewired_players[active_controller].GetButton("Left")) // NAVIGATION LEFT
                {
                    if (transition_time == 1 || axis_up == true)
                    {
                        Button b = event_system.currentSelectedGameObject.GetComponent<Button>();
                        if (b != null)
                        {
                            if (b.navigation.selectOnLeft != null)
                            {
                                b.navigation.selectOnLeft.Select();
                                transition_time = 0.5f;
                                axis_up = false;
                            }
                        }
                    }
                }
            }
            // Turns single-press mode back on once everything is released, but only while the
            // repeat timer is still running.
            if (transition_time < 1 && GameManager.rewired_players[active_controller].GetAxis("Horizontal") < Global.joystick_cap_menu && GameManager.rewired_players[active_controller].GetAxis("Horizontal") > -Global.joystick_cap_menu && GameManager.rewired_players[active_controller].GetAxis("Vertical") < Global.joystick_cap_menu && GameManager.rewired_players[active_controller].GetAxis("Vertical") > -Global.joystick_cap_menu
                                                                               && !GameManager.rewired_players[active_controller].GetButton("Up") && !GameManager.rewired_players[active_controller].GetButton("Down") && !GameManager.rewired_players[active_controller].GetButton("Left") && !GameManager.rewired_players[active_controller].GetButton("Right")
                                                                               && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow) && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow))
            {
                axis_up = true;
            }
        }
        // TIME
        float tmp = Time.realtimeSinceStartup - last_time;
        last_time = Time.realtimeSinceStartup;
        // The timer and option changes run only while GameManager reports the game as paused.
        if (GameManager.IsPaused())
        {
            // TRANSITIONS
            if (transition_time < 1)
            {
                // Example: from 0.5 at speed 3 with 0.05 s frames, the timer goes 0.65, 0.8, 0.95,
                // and is then clamped to 1.
                transition_time += tmp * transition_speed;
                if (transition_time > 1)
                    transition_time = 1;
            }
            // SOUNDBOARD OPTIONS
            GameObject current = event_system.currentSelectedGameObject;
            // Holding left or right on an option row changes it each time the timer fills. The
            // threshold here is a fixed 0.2, not joystick_cap_menu.
            if (current == controls || current == sfx || current == music || current == fullscreen || current == resolution || current == gamma || current == hints || current == display || current == friendly_fire || current == shake || current == rumble)
            {
                if (transition_time == 1)
                {
                    if (GameManager.rewired_players[active_controller].GetAxis("Horizontal") > 0.2f || GameManager.rewired_players[active_controller].GetButton("Right") || Input.GetKey(KeyCode.RightArrow))
                    {
                        SwitchOptions(current, 1);
                    }
                    else if (GameManager.rewired_players[active_controller].GetAxis("Horizontal") < -0.2f || GameManager.rewired_players[active_controller].GetButton("Left") || Input.GetKey(KeyCode.LeftArrow))
                    {
                        SwitchOptions(current, -1);
                    }
                    // In windowed mode the screen size is re-read every frame while an option row
                    // is selected, and the resolution label follows it.
                    if (!Toolbox.fullscreen)
                    {
                        Toolbox.ResizeScreen();
                        resolution_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.width + "*" + Toolbox.height;
                    }
                }
            }
            else if (current == text_input_player2.gameObject || current == text_input2_start.gameObject || current == text_input2_select.gameObject || current == text_input2_up.gameObject
                                                              || current == text_input2_down.gameObject || current == text_input2_left.gameObject || current == text_input2_right.gameObject || current == text_input2_jump.gameObject
                                                              || current == text_input2_punch.gameObject || current == text_input2_kick.gameObject || current == text_input2_grab.gameObject || current == text_input2_sample.gameObject
                                                              || current == text_input2_dash.gameObject || current == text_input2_life.gameObject || current == text_input2_berserk.gameObject || current == text_input_restore.gameObject)
            {
                if (transition_time == 1)
                {
                    if (GameManager.IsRightPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.RightArrow))
                    {
                        FillMoveList();
                    }
                }
            }
            else if (current == controls_panel_image.gameObject)
            {
                if (transition_time == 1)
                {
                    if (GameManager.IsLeftPressed(Global.joystick_cap_menu) || Input.GetKey(KeyCode.LeftArrow))
                    {
                        CancelControlsPanel();                    
                    }
                }
            }
            // Start closes the menu. Return is excluded because it also acts as submit, and
            // settings are saved first only when an options row is selected.
            if (GameManager.rewired_players[active_controller].GetButtonDown("Start") && !Input.GetKeyDown(KeyCode.Return))
            {
                if (current == controls || current == sfx || current == music || current == fullscreen || current == resolution || current == gamma || current == hints || current == display || current == friendly_fire || current == shake || current == rumble)
                    SaveData();
                Resume();
            }
        }
    }

    /// <summary>
    /// Fills every static label from Toolbox.language and writes the current settings into each
    /// row's child named "Value" or "Switch". Those children must exist for GetComponent to be
    /// reached.
    /// </summary>
    void InitTexts()
    {
        text_resume.text = Toolbox.language.GetData("PAUSE_MENU_RESUME");
        text_load_last.text = Toolbox.language.GetData("PAUSE_MENU_LOAD_LAST");
        text_restart.text = Toolbox.language.GetData("PAUSE_MENU_RESTART");
        text_options.text = Toolbox.language.GetData("PAUSE_MENU_OPTIONS");
        text_menu.text = Toolbox.language.GetData("PAUSE_MENU_MENU");
        text_desktop.text = Toolbox.language.GetData("PAUSE_MENU_DESKTOP");
        text_options_title.text = Toolbox.language.GetData("PAUSE_MENU_OPTIONS");
        // SUB-MENUS
        text_load_last_confirm.text = Toolbox.language.GetData("PAUSE_MENU_LOAD_LAST_DESC");
        text_load_last_yes.text = Toolbox.language.GetData("YES");
        text_load_last_no.text = Toolbox.language.GetData("NO");
        text_restart_confirm.text = Toolbox.language.GetData("PAUSE_MENU_RESTART_DESC");
        text_restart_yes.text = Toolbox.language.GetData("YES");
        text_restart_no.text = Toolbox.language.GetData("NO");
        text_menu_confirm.text = Toolbox.language.GetData("PAUSE_MENU_MENU_DESC");
        text_menu_yes.text = Toolbox.language.GetData("YES");
        text_menu_no.text = Toolbox.language.GetData("NO");
        text_desktop_confirm.text = Toolbox.language.GetData("PAUSE_MENU_DESKTOP_DESC");
        text_desktop_yes.text = Toolbox.language.GetData("YES");
        text_desktop_no.text = Toolbox.language.GetData("NO");
        text_back.text = Toolbox.language.GetData("MENU_BACK");
        // OPTIONS
        text_controls.text = Toolbox.language.GetData("OPTIONS_CONTROLS");
        text_sfx.text = Toolbox.language.GetData("OPTIONS_SFX");
        text_music.text = Toolbox.language.GetData("OPTIONS_MUSIC");
        text_fullscreen.text = Toolbox.language.GetData("OPTIONS_FULLSCREEN");
        text_resolution.text = Toolbox.language.GetData("OPTIONS_RESOLUTION");
        text_gamma.text = Toolbox.language.GetData("OPTIONS_GAMMA");
        text_hints.text = Toolbox.language.GetData("OPTIONS_HINTS");
        text_display.text = Toolbox.language.GetData("OPTIONS_DISPLAY");
        text_friendly_fire.text = Toolbox.language.GetData("MENU_FRIENDLY_FIRE");
        text_shake.text = Toolbox.language.GetData("OPTIONS_SHAKE");
        text_rumble.text = Toolbox.language.GetData("OPTIONS_RUMBLE");
        // Volumes are shown as rounded steps, e.g. 0.7 is shown as 7.
        sfx_panel.transform.FindChild("Value").GetComponent<Text>().text = (int)Math.Round(Toolbox.sound_volume * 10) + string.Empty;
        music_panel.transform.FindChild("Value").GetComponent<Text>().text = (int)Math.Round(Toolbox.music_volume * 10) + string.Empty;
        fullscreen_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.fullscreen ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
        resolution_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.width + "*" + Toolbox.height;
        gamma_panel.transform.FindChild("Value").GetComponent<Text>().text = Toolbox.gamma + string.Empty;
        hints_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.show_hints ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
        display_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.display_crt ? Toolbox.language.GetData("OPTIONS_DISPLAY_CRT").ToUpper() : Toolbox.language.GetData("OPTIONS_DISPLAY_STANDARD").ToUpper();
        friendly_fire_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.friendly_fire ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
        // Shake has three levels; any value other than OFF or LOW shows the default label.
        if (Toolbox.shake_force == CameraShake.ShakeForce.OFF)
            shake_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.language.GetData("OFF").ToUpper();
        else if (Toolbox.shake_force == CameraShake.ShakeForce.LOW)
            shake_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.language.GetData("OPTIONS_LOW").ToUpper();
        else
            shake_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.language.GetData("OPTIONS_DEFAULT").ToUpper();
        rumble_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.rumble ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
    }

    /// <summary>
    /// Applies one step left (-1) or right (+1) to option row go. It pushes the new value into
    /// Toolbox or the game, refreshes the row label, and plays a sound when something changed.
    /// Resetting transition_time to 0.5 makes a held direction repeat about every 0.17 s.
    /// </summary>
    void SwitchOptions(GameObject go, int dir)
    {
        transition_time = 0.5f;
        // The controls row has no left/right setting; only the repeat timer is reset.
        if (go == controls)// CONTROLS
        {
        }
        else if (go == sfx)// SFX
        {
            // Clamped to 0..10: right at 10 does nothing and plays no sound, while 7 right gives 8
            // and a Toolbox volume of 0.8.
            if ((dir == 1 && sound_volume < 10) || (dir == -1 && sound_volume > 0))
            {
                sound_volume += dir;
                Toolbox.sound_volume = ((float)sound_volume) / 10;
                PlaySound(Soundbank.navigate_sound);
                sfx_panel.transform.FindChild("Value").GetComponent<Text>().text = (sound_volume) + string.Empty;
                Toolbox.UpdateVolume();
            }
        }
        else if (go == music)// MUSIQUE
        {
            if ((dir == 1 && music_volume < 10) || (dir == -1 && music_volume > 0))
            {
                music_volume += dir;
                Toolbox.music_volume = ((float)music_volume) / 10;
                PlaySound(Soundbank.navigate_sound);
                music_panel.transform.FindChild("Value").GetComponent<Text>().text = music_volume + string.Empty;
                Toolbox.UpdateVolume();
            }
        }
        else if (go == fullscreen)// FULLSCREEN
        {
            // Toggles in either direction; dir is not used.
            bool b = !Toolbox.fullscreen;
            Screen.fullScreen = b;
            Toolbox.fullscreen = b;
            PlaySound(Soundbank.navigate_sound);
            fullscreen_panel.transform.FindChild("Switch").GetComponent<Text>().text = (b) ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
            // When switching to fullscreen, the stored resolution is checked first. The label
            // shows Toolbox.width and height in both cases.
            if (b)
                Toolbox.CheckResolution();
            Text text = resolution_panel.transform.FindChild("Switch").GetComponent<Text>();
            text.text = Toolbox.width + "*" + Toolbox.height;
        }
        else if (go == resolution)// RESOLUTION
        {
            // SwitchResolution steps the resolution by dir and returns the text for the label.
            resolution_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.SwitchResolution(dir);
            PlaySound(Soundbank.navigate_sound);
        }
        else if (go == gamma)// GAMMA
        {
            // Gamma moves by 1 within 80..120, e.g. right at 120 is ignored. The 0.8 reset makes a
            // held change repeat faster, about every 0.07 s at speed 3.
            if ((dir == 1 && Toolbox.gamma < 120) || (dir == -1 && Toolbox.gamma > 80))
            {
                transition_time = 0.8f;
                PlaySound(Soundbank.navigate_sound);
                Toolbox.gamma += dir;
                gamma_panel.transform.FindChild("Value").GetComponent<Text>().text = Toolbox.gamma + string.Empty;
                GameManager.camera_zoom.UpdateGamma();
            }
        }
        else if (go == hints)// HINTS
        {
            // Hints, display, friendly fire and rumble are plain toggles that ignore dir.
            bool b = !Toolbox.show_hints;
            Toolbox.show_hints = b;
            PlaySound(Soundbank.navigate_sound);
            hints_panel.transform.FindChild("Switch").GetComponent<Text>().text = (b) ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
        }
        else if (go == display)// DISPLAY
        {
            bool b = !Toolbox.display_crt;
            Toolbox.display_crt = b;
            PlaySound(Soundbank.navigate_sound);
            display_panel.transform.FindChild("Switch").GetComponent<Text>().text = (b) ? Toolbox.language.GetData("OPTIONS_DISPLAY_CRT").ToUpper() : Toolbox.language.GetData("OPTIONS_DISPLAY_STANDARD").ToUpper();
            GameManager.camera_zoom.UpdateDisplay();
        }
        else if (go == friendly_fire)// FRIENDLY FIRE
        {
            bool b = !Toolbox.friendly_fire;
            Toolbox.friendly_fire = b;
            PlaySound(Soundbank.navigate_sound);
            // Friendly fire is written both to Toolbox and to the live GameManager flag.
            GameManager.friendly_fire = b;
            friendly_fire_panel.transform.FindChild("Switch").GetComponent<Text>().text = (b) ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
        }
        else if (go == shake)// SHAKE
        {
            // Shake steps through OFF, LOW and DEFAULT without wrapping; at either end a press
            // changes nothing and plays no sound.
            if (dir == 1)
            {
                if (Toolbox.shake_force == CameraShake.ShakeForce.OFF)
                {
                    Toolbox.shake_force = CameraShake.ShakeForce.LOW;
                    shake_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.language.GetData("OPTIONS_LOW").ToUpper();
                    PlaySound(Soundbank.navigate_sound);
                }
                else if (Toolbox.shake_force == CameraShake.ShakeForce.LOW)
                {
                    Toolbox.shake_force = CameraShake.ShakeForce.DEFAULT;
                    shake_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.language.GetData("OPTIONS_DEFAULT").ToUpper();
                    PlaySound(Soundbank.navigate_sound);
                }
            }
            else if (dir == -1)
            {
                if (Toolbox.shake_force == CameraShake.ShakeForce.DEFAULT)
                {
                    Toolbox.shake_force = CameraShake.ShakeForce.LOW;
                    shake_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.language.GetData("OPTIONS_LOW").ToUpper();
                    PlaySound(Soundbank.navigate_sound);
                }
                else if (Toolbox.shake_force == CameraShake.ShakeForce.LOW)
                {
                    Toolbox.shake_force = CameraShake.ShakeForce.OFF;
                    shake_panel.transform.FindChild("Switch").GetComponent<Text>().text = Toolbox.language.GetData("OFF").ToUpper();
                    PlaySound(Soundbank.navigate_sound);
                }
            }
        }
        else if (go == rumble)// RUMBLE
        {
            bool b = !Toolbox.rumble;
            Toolbox.rumble = b;
            PlaySound(Soundbank.navigate_sound);
            rumble_panel.transform.FindChild("Switch").GetComponent<Text>().text = (b) ? Toolbox.language.GetData("ON").ToUpper() : Toolbox.language.GetData("OFF").ToUpper();
        }
    }

    /// <summary>
    /// Both this and FillControlPanel just rebuild the mapping panel, which also hides the move
    /// list image.
    /// </summary>
    public void CancelControlsPanel()
    {
        FillMappingPanel();
    }

    public void FillControlPanel()
    {
        FillMappingPanel();
    }

    /// <summary>
    /// Builds the mapping panel. It reads which player number each keyboard column is assigned to
    /// and fills every action label and both columns' button names for those players. It then
    /// selects the first column header and puts the row highlight at its starting position.
    /// </summary>
    public void FillMappingPanel()
    {
        int i1 = Remapping.GetKeyboardAssignement(0);
        int i2 = Remapping.GetKeyboardAssignement(1);
        controls_panel_image.enabled = false;
        event_system.SetSelectedGameObject(text_input_player1.gameObject);
        text_input_mapping_title.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_TITLE")).ToUpper();
        // Headers end with the player digit. SelectPlayer and SelectMapping read it back from the
        // last character, which holds while the number is a single digit.
        text_input_player1.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + i1;
        text_input_player2.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("PLAYER")).ToUpper() + " " + i2;
        text_label_start.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_START")).ToUpper();
        text_input_start.text = GameManager.GetButtonName("Start", i1);
        text_input2_start.text = GameManager.GetButtonName("Start", i2);
        text_label_select.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_SELECT")).ToUpper();
        text_input_select.text = GameManager.GetButtonName("Select", i1);
        text_input2_select.text = GameManager.GetButtonName("Select", i2);
        text_label_up.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_UP")).ToUpper();
        text_input_up.text = GameManager.GetButtonName("Up", i1);
        text_input2_up.text = GameManager.GetButtonName("Up", i2);
        text_label_down.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_DOWN")).ToUpper();
        text_input_down.text = GameManager.GetButtonName("Down", i1);
        text_input2_down.text = GameManager.GetButtonName("Down", i2);
        text_label_left.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_LEFT")).ToUpper();
        text_input_left.text = GameManager.GetButtonName("Left", i1);
        text_input2_left.text = GameManager.GetButtonName("Left", i2);
        text_label_right.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_RIGHT")).ToUpper();
        text_input_right.text = GameManager.GetButtonName("Right", i1);
        text_input2_right.text = GameManager.GetButtonName("Right", i2);
        text_label_jump.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_JUMP")).ToUpper();
        text_input_jump.text = GameManager.GetButtonName("Jump", i1);
        text_input2_jump.text = GameManager.GetButtonName("Jump", i2);
        text_label_grab.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_GRAB")).ToUpper();
        text_input_grab.text = GameManager.GetButtonName("Grab", i1);
        text_input2_grab.text = GameManager.GetButtonName("Grab", i2);
        text_label_punch.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_PUNCH")).ToUpper();
        text_input_punch.text = GameManager.GetButtonName("Punch", i1);
        text_input2_punch.text = GameManager.GetButtonName("Punch", i2);
        text_label_kick.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_KICK")).ToUpper();
        text_input_kick.text = GameManager.GetButtonName("Kick", i1);
        text_input2_kick.text = GameManager.GetButtonName("Kick", i2);
        text_label_sample.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_SAMPLE")).ToUpper();
        text_input_sample.text = GameManager.GetButtonName("Sample", i1);
        text_input2_sample.text = GameManager.GetButtonName("Sample", i2);
        text_label_dash.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_DASH")).ToUpper();
        text_input_dash.text = GameManager.GetButtonName("Dash", i1);
        text_input2_dash.text = GameManager.GetButtonName("Dash", i2);
        text_label_life.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_LIFE")).ToUpper();
        text_input_life.text = GameManager.GetButtonName("Life", i1);
        text_input2_life.text = GameManager.GetButtonName("Life", i2);
        text_label_berserk.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MAPPING_BERSERK")).ToUpper();
        text_input_berserk.text = GameManager.GetButtonName("Berserk", i1);
        text_input2_berserk.text = GameManager.GetButtonName("Berserk", i2);
        text_input_restore.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("RESTORE_DEFAULTS")).ToUpper();
        text_input_mapping_back.text = Toolbox.RemoveDiacritics(Toolbox.language.GetData("MENU_BACK")).ToUpper() + " ";
        RefreshMapping(0);
    }

    /// <summary>
    /// Tints the row's ArrowLeft and ArrowRight images orange (0.94, 0.53, 0) and plays a sound;
    /// DeselectOption sets them back to white. Both need those two child names.
    /// </summary>
    public void SelectOption(GameObject go)
    {
        PlaySound(Soundbank.navigate_sound);
        go.transform.FindChild("ArrowLeft").GetComponent<Image>().color = new Color(0.94f, 0.53f, 0, 1);
        go.transform.FindChild("ArrowRight").GetComponent<Image>().color = new Color(0.94f, 0.53f, 0, 1);
    }

    public void DeselectOption(GameObject go)
    {
        go.transform.FindChild("ArrowLeft").GetComponent<Image>().color = new Color(1, 1, 1, 1);
        go.transform.FindChild("ArrowRight").GetComponent<Image>().color = new Color(1, 1, 1, 1);
    }

    /// <summary>
    /// Freezes game time and refreshes all labels. It hides every CanvasGroup, then shows the root
    /// and its "List" group, so sub-panels always start hidden. Input is then read from the given
    /// controller index, and the event system starts on the resume button.
    /// </summary>
    public void Pause(int controller)
    {
        Time.timeScale = 0;
        InitTexts();
        // Transparence de base
        CanvasGroup[] canvasgroups = GetComponentsInChildren<CanvasGroup>();
        foreach (CanvasGroup cg in canvasgroups)
        {
            cg.alpha = 0;
        }
        GetComponent<CanvasGroup>().alpha = 1;
        transform.FindChild("List").GetComponent<CanvasGroup>().alpha = 1;
        active_controller = controller;
        event_system.enabled = true;
        event_system.SetSelectedGameObject(resume);
        // Survival disables load-last, and Update's navigation steps over it.
        text_load_last.GetComponent<Button>().interactable = !GameManager.survival;
    }

    /// <summary>
    /// Persists all settings through Toolbox.
    /// </summary>
    public void SaveData()
    {
        Toolbox.Instance.SaveData();
    }

    /// <summary>
    /// Shows and selects the move list image, so a left press returns to the mapping panel through
    /// Update. The sprite index comes from the language key (DEU 1, ESP 2, FRA 3, POL 4, POR 5, RUS
    /// 6, any other 0). It is taken from the Sony set when the icon bank is in the Sony category
    /// and from the Xbox set otherwise.
    /// </summary>
    public void FillMoveList()
    {
        PlaySound(Soundbank.submit_light_sound);
        event_system.SetSelectedGameObject(controls_panel_image.gameObject);
        controls_panel_image.enabled = true;
        switch (Toolbox.language.current.key)
        {
            case "DEU":
                controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[1] : xbox_controls_panel_sprites[1];
                break;
            case "ESP":
                controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[2] : xbox_controls_panel_sprites[2];
                break;
            case "FRA":
                controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[3] : xbox_controls_panel_sprites[3];
                break;
            case "POL":
                controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[4] : xbox_controls_panel_sprites[4];
                break;
            case "POR":
                controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[5] : xbox_controls_panel_sprites[5];
                break;
            case "RUS":
                controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[6] : xbox_controls_panel_sprites[6];
                break;
            default:
                controls_panel_image.sprite = Toolbox.icon_bank.input_category == Iconbank.Category.SONY ? sony_controls_panel_sprites[0] : xbox_controls_panel_sprites[0];
                break;
        }

    }

    /// <summary>
    /// Moves the highlight bar to y = 331 - 51 * (row - 1): row 1 sits at 331, row 3 at 229 and row
    /// 0 at 382. Row 15 hides the bar instead.
    /// </summary>
    public void RefreshMapping(int row)
    {
        PlaySound(Soundbank.navigate_sound);
        if (row == 15)
        {
            row_image.GetComponent<Image>().enabled = false;
        }
        else
        {
            row_image.GetComponent<Image>().enabled = true;
            row_image.anchoredPosition = new Vector2(0, 331 - (51 * (row - 1)));
        }
    }

    /// <summary>
    /// Restores the default keyboard mappings through Remapping, then redraws the panel from them.
    /// </summary>
    public void ResetMapping()
    {
        Remapping.ResetKeyboardMapping(true);
        FillMappingPanel();
    }

    /// <summary>
    /// Enters player-number mode for column 0 or 1. The digit at the end of the header becomes
    /// player_waiting, e.g. "PLAYER 2" gives 2, and arrows are added around the header. Any other
    /// column only changes selected_map.
    /// </summary>
    public void SelectPlayer(int column)
    {
        PlaySound(Soundbank.submit_light_sound);
        selected_map = column;
        if (column == 0)
        {
            player_waiting = int.Parse(text_input_player1.text.Substring(text_input_player1.text.Length - 1, 1));
            text_input_player1.text = "< " + text_input_player1.text + " >";
        }
        else if (column == 1)
        {
            player_waiting = int.Parse(text_input_player2.text.Substring(text_input_player2.text.Length - 1, 1));
            text_input_player2.text = "< " + text_input_player2.text + " >";
        }
    }

    /// <summary>
    /// Starts key capture for the action named by input. It remembers the selected cell, works out
    /// its column and player, shows "&lt; ? &gt;" and clears the selection. Update then skips
    /// navigation until SetMapping runs.
    /// </summary>
    public void SelectMapping(string input)
    {
        PlaySound(Soundbank.submit_light_sound);
        last_selected_object = event_system.currentSelectedGameObject;
        player_category_waiting = last_selected_object.transform.parent.name == "Vertical3" ? 1 : 0;
        // The player number comes from the last character of the matching column header.
        player_input_waiting = last_selected_object.transform.parent.name == "Vertical3" ? int.Parse(text_input_player2.text.Substring(text_input_player2.text.Length - 1, 1)) : int.Parse(text_input_player1.text.Substring(text_input_player1.text.Length - 1, 1));
        last_selected_object.GetComponent<Text>().text = "< ? >";
        event_system.SetSelectedGameObject(null);
        input_waiting = input;
    }

    /// <summary>
    /// Ends key capture by asking Remapping to rebind input_waiting in the captured column. Only
    /// when that returns a non-empty result is the mapping saved and the cell relabelled.
    /// Afterwards selection returns to the cell, the waiting state is cleared, the next frame is
    /// skipped and the settings are saved.
    /// </summary>
    public void SetMapping(string input)
    {
        PlaySound(Soundbank.submit_light_sound);

        string result = Remapping.ReplaceKeyboardMapping(player_category_waiting, input_waiting);
        if (result != String.Empty)
        {
            Remapping.SaveKeyboardMapping(true);
            last_selected_object.GetComponent<Text>().text = GameManager.GetButtonName(input_waiting, player_input_waiting);
        }
        event_system.SetSelectedGameObject(last_selected_object);
        last_selected_object = null;
        input_waiting = string.Empty;
        skip_next_frame = true;
        SaveData();
    }

    /// <summary>
    /// Hides the menu and stops input at once, but Time.timeScale returns to 1 only at the end of
    /// the frame, through EndResume.
    /// </summary>
    public void Resume()
    {
        GetComponent<CanvasGroup>().alpha = 0;
        Toolbox.Instance.Resume();
        event_system.enabled = false;
        event_system.SetSelectedGameObject(null);
        StartCoroutine(EndResume());
    }

    IEnumerator EndResume()
    {
        yield return new WaitForEndOfFrame();
        Time.timeScale = 1;
    }

    /// <summary>
    /// Each of these three exits turns input off before asking the game manager for the reload or
    /// return to menu, then resumes time.
    /// </summary>
    public void LoadLastCheckpoint()
    {
        event_system.enabled = false;
        GameManager.current_game_manager.LaunchReloadLevel();
        Resume();
    }

    public void RestartLevel()
    {
        event_system.enabled = false;
        GameManager.current_game_manager.LaunchReloadWholeLevel();
        Resume();
    }

    public void ReturnToMenu()
    {
        event_system.enabled = false;
        GameManager.current_game_manager.LaunchReturnToMenu();
        Resume();
    }

    /// <summary>
    /// Has no effect when running inside the Unity editor.
    /// </summary>
    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Every menu sound goes through the AudioManager on this object, with a fixed category and
    /// character.
    /// </summary>
    public void PlaySound(string sound)
    {
        audio_manager.PlaySound(sound, Soundbank.Category.CHARACTER, Character.Name.SERGEI);
    }
}
