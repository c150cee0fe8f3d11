/*
 * Checks the Inn's paid games and food against their fees and prices, and that each is refused
 * without enough gold, with nothing charged. The Inn's static Dice is replaced by fixed sequences
 * so each outcome is fixed. The player starts with 100 gold.
 */
using UsurperRemake.Locations;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class InnGamesTests
{
    [Fact]
    public async Task TheDrinkingGamePaysThePotToTheHardierDrinkerAndNeedsTheFee()
    {
        var player = TestSupport.NewGame();
        // the rival, the player's roll, the rival's roll
        InnLocation.Dice = new TestSupport.SequenceRandom(0, 19, 0);
        await TestSupport.Play(player, GameLocation.TheInn, "G", "");
        // The player pays the fee and wins the pot of both fees. For example, a fee of 10 would
        // leave 100 - 10 + 20 = 110.
        Assert.Equal(100 - InnLocation.DrinkingGameFee + 2 * InnLocation.DrinkingGameFee, player.Gold);

        player.Gold = InnLocation.DrinkingGameFee - 1;
        var output = await TestSupport.Play(player, GameLocation.TheInn, "G");
        Assert.Contains(Loc.Get("inn.game_no_gold", InnLocation.DrinkingGameFee), output);
        // One gold short of the fee is refused, and the purse is left untouched.
        Assert.Equal(InnLocation.DrinkingGameFee - 1, player.Gold);
    }

    [Fact]
    public async Task FoodHealsAQuarterForItsPriceAndIsRefusedWithoutIt()
    {
        var player = TestSupport.NewGame();
        player.HP = 10;
        await TestSupport.Play(player, GameLocation.TheInn, "O", "");
        // A meal adds a quarter of MaxHP, rounded down, and costs FoodPrice.
        Assert.Equal((10 + player.MaxHP / 4, 100 - InnLocation.FoodPrice), (player.HP, player.Gold));

        player.Gold = 3;
        await TestSupport.Play(player, GameLocation.TheInn, "O");
        // With 3 gold the meal is refused, so neither HP nor gold changes.
        Assert.Equal((10 + player.MaxHP / 4, 3), (player.HP, player.Gold));
    }

    [Fact]
    public async Task DiceWinTheStakeWhenThePlayerRollsHigherAndNeedGold()
    {
        var player = TestSupport.NewGame();
        InnLocation.Dice = new TestSupport.SequenceRandom(5, 5, 0, 0);
        // The stake is 50, and the player ends with 150, winning it once.
        await TestSupport.Play(player, GameLocation.TheInn, "L", "50", "");
        Assert.Equal(150, player.Gold);

        player.Gold = 0;
        // With no gold, the dice game is refused before any stake is asked for.
        var output = await TestSupport.Play(player, GameLocation.TheInn, "L");
        Assert.Contains(Loc.Get("inn.dice_no_gold"), output);
    }
}
