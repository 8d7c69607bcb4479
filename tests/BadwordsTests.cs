/*
 * Checks Badwords. Clean drops the spaces and punctuation around a filtered word and puts the
 * mask, spaced, in its place, and it leaves a clean line as typed. CleanNickname strips
 * punctuation, and VisibleNickname brackets names with fewer than three ASCII letters or digits.
 */
using Xunit;
using Zalritor;

public class BadwordsTests {
	[Fact]
	public void ChatLineIsMaskedCleanLineKeptAsTypedAndNicknameMadeVisible() {
		Assert.Equal("whatthe ♥ ", Badwords.Clean("what the sh1t!", "♥"));
		Assert.Equal("Nice race, well done :)", Badwords.Clean("Nice race, well done :)", "♥"));
		Assert.Equal("Bob", "<B'o,b>".CleanNickname());
		Assert.Equal(">[[ X Y ]]<", "X    Y".VisibleNickname());
		Assert.Equal("Bob", "Bob".VisibleNickname());
	}

	[Fact]
	public void RunsAreCutToTwoSoDoubleLettersStillMatch() {
		Assert.Equal("you ♥ ", Badwords.Clean("you a s s h o l e", "♥"));
		Assert.Equal(" ♥ ", Badwords.Clean("asssshole!!", "♥"));
		Assert.Equal("Good gaaame", Badwords.Clean("Good gaaame", "♥"));
	}

	[Fact]
	public void FewerThanThreeAsciiLettersOrDigitsGetBracketed() {
		// é is not ASCII and - is neither a letter nor a digit, so only 1 and a count, giving 2.
		Assert.Equal(2, "é-1a".CountAlphaNumeric());
		Assert.Equal(">[[ é1a ]]<", "é1a".VisibleNickname());
		Assert.Equal("Zé12", "Zé12".VisibleNickname());
	}
}
