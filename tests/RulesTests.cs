/*
 * Checks PasswordAdvisor's email and strength rules, TextValidation.ReplaceInvalid, and
 * EventManager's subscribe, trigger and unsubscribe cycle with xUnit. Parallel runs are turned off
 * for the assembly because the event test resets the static Engine and sets
 * Application.persistentDataPath.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RulesTests
{
	[Theory]
	[InlineData("dj@example.com", true)]
	[InlineData("", false)]
	[InlineData("dj@example.", false)]
	[InlineData("@example.com", false)]
	[InlineData("dj@examplecom", false)]
	[InlineData("dj.name@example", false)]
	public void ValidEmailNeedsNameAtAndDotAfterIt(string email, bool valid)
	{
		Assert.Equal(valid, PasswordAdvisor.ValidEmail(email));
	}

	[Theory]
	[InlineData("", PasswordScore.Blank)]
	[InlineData("abc", PasswordScore.VeryWeak)]
	[InlineData("abcdef", PasswordScore.Blank)]
	[InlineData("abcdef1", PasswordScore.VeryWeak)]
	[InlineData("abcdefgh1", PasswordScore.Weak)]
	[InlineData("Abcdefgh1", PasswordScore.Medium)]
	[InlineData("Abcdefghijk1", PasswordScore.Strong)]
	[InlineData("Abcdefghijk1!", PasswordScore.VeryStrong)]
	public void StrengthCountsLengthDigitsCaseAndSymbols(string password, PasswordScore score)
	{
		Assert.Equal(score, PasswordAdvisor.CheckStrength(password));
	}

	[Fact]
	public void ReplaceInvalidKeepsLettersDigitsSpaceDashUnderscoreAndFoldsSpaces()
	{
		// The "!" and "?" are dropped, and the two spaces left after removing "!" fold into one.
		Assert.Equal("My Track_1-2", TextValidation.ReplaceInvalid("My!  Track_1-2?"));
	}

	[Fact]
	public void EventManagerDeliversAcrossObjectsUntilStopListening()
	{
		// Resetting first and pointing persistent data at a new temp directory keeps earlier
		// tests' state out of this one.
		Engine.Reset();
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		Engine.Build(() => new GameObject("Events").AddComponent<EventManager>());
		int heard = 0;
		UnityEngine.Events.UnityAction listener = () => heard++;
		EventManager.StartListening("track.saved", listener);

		// The first trigger raises heard to 1; the trigger after StopListening must leave it at 1.
		EventManager.TriggerEvent("track.saved");
		EventManager.StopListening("track.saved", listener);
		EventManager.TriggerEvent("track.saved");

		Assert.Equal(1, heard);
	}
}
