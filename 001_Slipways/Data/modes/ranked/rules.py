# A ranked game ends once its years have passed. Its result is then kept beside the final save
# (GameResult) and sent to the ranked server; a result the server has not answered yet is sent
# again when the ranked page opens.

RANKED_YEARS = 20


class RankedGame:
    def bind(self, cond):
        self.cond = cond
        cond.ReactTo(Trigger.NewTurn, self.year_passed)
        cond.ReactTo(Trigger.ScenarioComplete, self.keep_result)

    def year_passed(self, data):
        if data["turn"] >= RANKED_YEARS:
            game.WinningLosing.EndScenario({
                "outcome": "ranked_end",
                "heading": LS("ranked.end.heading", "The ranked week's game is over"),
                "defeat": False,
            })

    def keep_result(self, data):
        config = game.GameConfig
        if config.RankedInfo is None:
            return
        api = game.SlipwaysAPI
        result = GameResult.From({
            "mode": "ranked",
            "week": config.RankedInfo.Week,
            "difficulty": api.DifficultyToNumber(config.Difficulty.ID),
            "seed": config.Sector.Seed,
            "score": data["score"],
            "playerID": api.GetPlayerID(),
            "gameID": unique_id(),
            "status": GameResult.StatusPending,
        })
        result.SaveToDisk()
        api.TrySubmittingRankedResult(result)
