/*
 * The rock-paper-scissors mini-game: a whole match through RPSMiniGameController, its canvas, audio
 * and animation controllers as a scene joins them; the scripted enemy answers, the alternating
 * speakers, the ignored animation callbacks and the rules of RPSAnswerExtensions.
 */
using System.Linq;
using SYNEDOR.Dorvarel.MiniGames;
using SYNEDOR.Dorvarel.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityHost;
using Xunit;

namespace Dorvarel.Tests
{
    /// <summary>
    /// Plays the rock-paper-scissors mini-game in a hosted scene: Build puts the game, canvas and
    /// audio controllers on one GameObject, gives each side an RPSAnimationController with an
    /// Animator, and sets the audio's ten lines. In a round, the canvas's Select call sets both
    /// sides' answer bools, the two AnimationCompleted callbacks score it and start one spoken
    /// line, and 0.25 s frames carry it through the line and the gap back to the selection canvas.
    /// The scripted results passed to Build decide the enemy's answer round by round. Play wraps
    /// one such round and is shared by most tests.
    /// </summary>
    public class RpsTests : WorldFixture
    {
        /// <summary>
        /// The ten line fields given to the audio controller, one per speaker and result; spelling
        /// follows the field names.
        /// </summary>
        private static readonly string[] s_lines =
        {
            "_playerRoundWin", "_playerRoundDraw", "_playerRoundLoose", "_playerGameWin", "_playerGameLoose",
            "_enemyRoundWin", "_enemyRoundDraw", "_enemyRoundLoose", "_enemyGameWin", "_enemyGameLoose"
        };
        /// <summary>
        /// Animator bool names for the answers, in the order Play reads them from the enemy.
        /// </summary>
        private static readonly string[] s_answers = { "rock", "paper", "scissors" };

        private RPSMiniGameController _game;
        private RPSCanvasController _canvas;
        private RPSAnimationController _player, _enemy;
        private Animator _playerAnimator, _enemyAnimator;
        private GameObject _score, _selection, _subtitles;
        private TextMeshProUGUI _playerScore, _enemyScore, _subtitleText;
        private AudioSource _source;
        /// <summary>
        /// Counts OnGameCompleted calls; the first test expects one at the end of its match.
        /// </summary>
        private int _completed;

        // Lines last 1 s, with 0.5 s between them; the line's text is its field's name.
        private void Build(int roundsToWin, params object[] intended)
        {
            // Created outside Load and assigned to the controller's OnGameCompleted field, so the
            // test sees its calls through _completed.
            var completed = new UnityEvent();
            completed.AddListener(() => _completed++);
            Host.Load(() =>
            {
                _player = new GameObject("Player").AddComponent<RPSAnimationController>();
                _enemy = new GameObject("Enemy").AddComponent<RPSAnimationController>();
                _score = new GameObject("Score");
                _selection = new GameObject("Selection");
                _subtitles = new GameObject("Subtitles");
                // Subtitles start hidden; they show only while a line plays.
                _subtitles.SetActive(false);
                _playerScore = new GameObject("PlayerScore").AddComponent<TextMeshProUGUI>();
                _enemyScore = new GameObject("EnemyScore").AddComponent<TextMeshProUGUI>();
                _subtitleText = _subtitles.AddComponent<TextMeshProUGUI>();
                var go = new GameObject("RPS");
                _source = go.AddComponent<AudioSource>();
                // intended holds one scripted result per round, used in round order; rounds past
                // its end are unscripted.
                _game = go.AddComponent<RPSMiniGameController>().Set(("_requiredRoundsToWin", roundsToWin),
                    ("_playerAnimationController", _player), ("_enemyAnimationController", _enemy),
                    ("_intendedResults", intended), ("OnGameCompleted", completed));
                // The canvas and audio controllers are fetched, not added: the tests expect them
                // to come with the game controller.
                _canvas = go.GetComponent<RPSCanvasController>().Set(("_scoreDisplayCanvas", _score),
                    ("_rpsSelectionCanvas", _selection), ("_playerScoreText", _playerScore), ("_enemyScoreText", _enemyScore));
                var audio = go.GetComponent<RPSAudioController>().Set(("_audioSource", _source),
                    ("_delayBetweenAudioClips", 0.5f), ("_subtitlesCanvas", _subtitles), ("_subtitlesText", _subtitleText));
                foreach (string line in s_lines)
                {
                    // Every line gets a 1 s clip, so each spoken line lasts the same, which the
                    // frame counts in the tests rely on.
                    audio.Set(line, ScriptableObject.CreateInstance<TextContainer>().Set(("_text", line), ("_audio", Clip(line, 1f))));
                }
            });
            // The Animators are read after Load from the animation controllers' objects; the tests
            // check their answer and reset bools.
            _playerAnimator = _player.GetComponent<Animator>();
            _enemyAnimator = _enemy.GetComponent<Animator>();
        }

        /// <summary>Plays one round up to its line's end; returns the enemy's answer and the line.</summary>
        private (string Enemy, string Line) Play(System.Action select)
        {
            select();
            // Read before the callbacks, since the round's reset later clears the answer bools;
            // joining with commas turns two set answers into one string that matches no single
            // answer.
            string enemy = string.Join(",", s_answers.Where(_enemyAnimator.GetBool));
            // Both callbacks are needed: the round is scored only after the second.
            _player.AnimationCompleted();
            _enemy.AnimationCompleted();
            string line = _subtitleText.text;
            // Six 0.25 s frames cover the 1 s line and the 0.5 s gap, bringing the game back to
            // the selection canvas.
            Host.RunFrames(6, 0.25f);
            return (enemy, line);
        }

        [Fact]
        public void AMatchPlaysRoundsWithTheirLinesUntilASideWins()
        {
            // Two wins end the match; the script makes round 1 a player win, rounds 2 and 3 draws
            // and round 4 the deciding player win.
            Build(2, "PlayerWin", "Draw", "Draw", "PlayerWin");
            // A stale score shows that StartRPS writes 0 to both texts.
            _playerScore.text = "7";
            Assert.False(_score.activeSelf);

            _game.StartRPS();
            Assert.True(_score.activeSelf && _selection.activeSelf);
            Assert.Equal(("0", "0"), (_playerScore.text, _enemyScore.text));

            _canvas.SelectRock();
            Assert.False(_selection.activeSelf);
            Assert.True(_playerAnimator.GetBool("rock") && _playerAnimator.GetBool("rpsSelection"));
            // Scripted PlayerWin against rock makes the enemy answer scissors.
            Assert.True(_enemyAnimator.GetBool("scissors") && _enemyAnimator.GetBool("rpsSelection"));
            _player.AnimationCompleted();
            Assert.Equal("0", _playerScore.text);
            _enemy.AnimationCompleted();
            Assert.Equal(("1", "0"), (_playerScore.text, _enemyScore.text));
            Assert.True(_subtitles.activeSelf && _source.isPlaying);
            // Either side may speak a round's line, so the player's win or the enemy's loss is
            // accepted.
            Assert.Contains(_subtitleText.text, new[] { "_playerRoundWin", "_enemyRoundLoose" });
            // Traced in 0.25 s frames: subtitles still up at 0.75 s, gone with the audio at 1.0 s,
            // selection still hidden at 1.25 s and back at 1.5 s.
            Host.RunFrames(3, 0.25f);
            Assert.True(_subtitles.activeSelf);
            Host.RunFrames(1, 0.25f);
            Assert.False(_subtitles.activeSelf || _source.isPlaying);
            Host.RunFrames(1, 0.25f);
            Assert.False(_selection.activeSelf);
            Host.RunFrames(1, 0.25f);
            Assert.True(_selection.activeSelf);
            // Back at selection, the answer bools are cleared and reset is set on both animators.
            Assert.False(_playerAnimator.GetBool("rock") || _enemyAnimator.GetBool("scissors"));
            Assert.True(_playerAnimator.GetBool("reset") && _enemyAnimator.GetBool("reset"));

            var draws = new[] { Play(_canvas.SelectPaper), Play(_canvas.SelectScissors) };
            Assert.Equal(new[] { "paper", "scissors" }, draws.Select(d => d.Enemy));
            // Sorted because which draw comes first is not fixed; what is fixed is that the two
            // draws use different speakers.
            Assert.Equal(new[] { "_enemyRoundDraw", "_playerRoundDraw" }, draws.Select(d => d.Line).OrderBy(l => l));
            Assert.Equal(("1", "0"), (_playerScore.text, _enemyScore.text));

            // The deciding round: the winner's line, then the loser's, then the game ends.
            _canvas.SelectPaper();
            _player.AnimationCompleted();
            _enemy.AnimationCompleted();
            Assert.Equal(("2", "_playerGameWin"), (_playerScore.text, _subtitleText.text));
            // After 1.5 s the loser's line starts; 1.5 s after that the score canvas hides and
            // OnGameCompleted fires once.
            Host.RunFrames(6, 0.25f);
            Assert.Equal("_enemyGameLoose", _subtitleText.text);
            Host.RunFrames(5, 0.25f);
            Assert.True(_score.activeSelf);
            Assert.Equal(0, _completed);
            Host.RunFrames(1, 0.25f);
            Assert.False(_score.activeSelf || _selection.activeSelf);
            Assert.Equal(1, _completed);

            // A new match after completion starts from 0-0 with both canvases shown again.
            _game.StartRPS();
            Assert.Equal(("0", "0"), (_playerScore.text, _enemyScore.text));
            Assert.True(_score.activeSelf && _selection.activeSelf);
        }

        [Fact]
        public void ScriptedRoundsGiveTheirAnswersAndEachKindOfResultAlternatesItsSpeaker()
        {
            // Three wins are needed, so the match never ends within the five scripted rounds;
            // FollowUp decides by the score, as the trailing comments trace.
            Build(3, "PlayerWin", "PlayerLoose", "Draw", "FollowUp", "FollowUp");
            _game.StartRPS();

            var won = Play(_canvas.SelectRock);           // 1-0
            var lost = Play(_canvas.SelectPaper);         // 1-1
            var draw = Play(_canvas.SelectScissors);      // counts as a round
            var levelFollowUp = Play(_canvas.SelectRock); // level: the player wins, 2-1
            var aheadFollowUp = Play(_canvas.SelectRock); // ahead: the enemy wins, 2-2

            // Each enemy answer follows from the player's answer and the script: PlayerLoose
            // against paper needs scissors, and FollowUp while the player leads needs paper to
            // beat rock.
            Assert.Equal(new[] { "scissors", "scissors", "scissors", "scissors", "paper" },
                new[] { won, lost, draw, levelFollowUp, aheadFollowUp }.Select(r => r.Enemy));
            Assert.Equal(("2", "2"), (_playerScore.text, _enemyScore.text));
            // The two player wins were spoken by different sides, as were the two enemy wins.
            Assert.Equal(new[] { "_enemyRoundLoose", "_playerRoundWin" }, new[] { won.Line, levelFollowUp.Line }.OrderBy(l => l));
            Assert.Equal(new[] { "_enemyRoundWin", "_playerRoundLoose" }, new[] { lost.Line, aheadFollowUp.Line }.OrderBy(l => l));

            // Past the script's end the answer is random: still exactly one.
            Assert.Contains(Play(_canvas.SelectPaper).Enemy, s_answers);
        }

        [Fact]
        public void AnimationCallbacksBeforeTheAnswerAreIgnored()
        {
            // Only round 1 is scripted, as an enemy win.
            Build(3, "PlayerLoose");
            for (int i = 0; i < 2; i++)
            {
                // Inactive, then awaiting the player's answer.
                _player.AnimationCompleted();
                _enemy.AnimationCompleted();
                Assert.False(_subtitles.activeSelf || _source.isPlaying);
                // The first pass calls back before StartRPS, the second while the game waits for
                // an answer; neither scores or speaks.
                _game.StartRPS();
            }
            Assert.Equal(("0", "0"), (_playerScore.text, _enemyScore.text));

            // The first answer still gets the first round's script.
            Assert.Equal("paper", Play(_canvas.SelectRock).Enemy);
            // Scripted PlayerLoose against rock gives paper and scores the enemy's first point.
            Assert.Equal(("0", "1"), (_playerScore.text, _enemyScore.text));
        }

        [Fact]
        public void AnswersBeatDrawAndLooseAroundTheCycle()
        {
            // In this order each answer is beaten by the next one around the cycle.
            var answers = new[] { RPSAnswer.Rock, RPSAnswer.Paper, RPSAnswer.Scissors };
            for (int i = 0; i < 3; i++)
            {
                // For i = 2, Scissors has winner Rock (index 0) and looser Paper (index 1).
                RPSAnswer answer = answers[i], winner = answers[(i + 1) % 3], looser = answers[(i + 2) % 3];
                Assert.Equal((winner, looser), (answer.GetWinner(), answer.GetLooser()));
                Assert.True(answer.Beats(looser) && answer.LoosesAgainst(winner) && answer.Draws(answer));
                Assert.False(answer.Beats(winner) || answer.Beats(answer) || answer.LoosesAgainst(looser) || answer.LoosesAgainst(answer));
                // An answer draws only with itself.
                Assert.False(answer.Draws(winner) || answer.Draws(looser));
            }
        }
    }
}
