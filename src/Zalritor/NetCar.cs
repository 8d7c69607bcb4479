/*
 * Relays a player's or bot's car events to the Photon master client during networked play, and
 * handles the same events locally when offline. enterCar and exitCar switch the character's
 * CharacterController off and on, and set the drivingCarID custom property. startRace unfreezes
 * the car and applies upgrades. Online, the master then broadcasts RPCstartRace; offline, bots
 * spawn and the game state changes here. rankWon either sends RPCrankWon to the master or calls
 * rankWonBot directly. rankWonBot uses the shared static Game.rankCount, so finish places follow
 * the order of its calls.
 */
using UnityEngine;

namespace Zalritor
{
    /// <summary>
    /// an instance of NetCar class is created both by player and bots to communicate to master all stuff regarding the car
    /// </summary>
    public class NetCar : MonoBehaviour
    {

        #region public variables
        /// <summary>
        /// Must be assigned before startRace, which reaches the driving vehicle through
        /// car.player.drivingCar.
        /// </summary>
        [HideInInspector]
        public PlayerEntity car;
        [HideInInspector]
        public mgNetPlayer netPlayer;
        #endregion
        /// <summary>
        /// Cached from Game.s in Awake and used by every method afterwards.
        /// </summary>
        Game g;
        [HideInInspector]
        public int drivingCarID;

        void Awake()
        {
            g = Game.s;
        }

        public void enterCar(PlayerEntity _car)
        {
            print("NetCar: enterCar");

            // The CharacterController stays disabled while driving; exitCar enables it again.
            GetComponent<CharacterController>().enabled=false;
            if (!Game.isSinglePlayer && !Game.netOff)
            {
                // Stores the car's netID as a string; exitCar writes "0" back to this property.
                g.gameManager.setMyCustomProp("drivingCarID",string.Empty + _car.netID);
                netPlayer.photonView.RPC("RPCenterCar", PhotonTargets.MasterClient, _car.netID, netPlayer.photonView.viewID);
            }
        }



        public void exitCar(PlayerEntity _car)
        {
            // Aborts before any RPC is sent when the object has no CharacterController.
            if (GetComponent<CharacterController>() == null)
            {
                print("WARNING: exitCar() called on " + _car.name + " but no CharacterController attached! ABORT");
                return;
            }
            GetComponent<CharacterController>().enabled = true;

           

            if (!Game.isSinglePlayer && !Game.netOff)
            {
                netPlayer.photonView.RPC("RPCexitCar", PhotonTargets.MasterClient, _car.netID, netPlayer.photonView.viewID);
                g.gameManager.setMyCustomProp("drivingCarID","0");
            }
        }



        public void startRace(){
            print("NetCar: startRace()");
            car.player.drivingCar.stopFreezeMode();
            // Only the local client's own car gets upgrades, and only when upgrades are enabled.
            if (car.player.isClient && Game.upgradesEnabled)
            {
                car.assignUpgrades(phpLogin.getUpgradesList(phpLogin.getUpgradesTxt()));
            }

            if (!Game.isSinglePlayer)
            {
                // Non-master clients send nothing here and get the race start from the master's
                // broadcast.
                if (PhotonNetwork.isMasterClient)
                {
                    netPlayer.photonView.RPC("RPCstartRace", PhotonTargets.All);
                }

            }
            else
            {
                // Free roam starts no bots.
                if (Game.chosenPhase != Game.kPhaseFreeRoam){
                    g.gameManager.botManager.startSpawnBots();
                }
                // Capture the flag switches to Battle; every other arena mode switches to Racing.
                g.StartCoroutine(g.setGameState(Game.arenaMode == ArenaMode.CaptureTheFlag ? GameState.Battle : GameState.Racing));
            }

        }

        public void rankWon(){
            g.gameManager.finish();

            Game.totalRacers = 6;
            print("TEMP BANDAID Game.totalRacers="+Game.totalRacers);


            if (!Game.isSinglePlayer && !Game.netOff) {
                print("XXXX CALL RPCrankWon!");
                // The master gets this client's photonID and elapsed time to rank the finish.
                netPlayer.photonView.RPC("RPCrankWon", PhotonTargets.MasterClient, g.client.photonID, g.elapsedTime);
            }else{
                print("SINGLEPLAYER: rankWonBot: g.player.photonID="+g.client.photonID);
                rankWonBot(g.client.photonID);
            }
        }


        ///_________rankWonBot__(for offline play)____
        public void rankWonBot(int rankWonPhotonID)
        {

            // Each call takes the next place: the first finisher gets 1, the second gets 2, and so
            // on.
            Game.rankCount++;
            print("rankWonBot() > Game.rankCount=" + Game.rankCount);


            // Campaign progress is saved only when the local client finishes first.
            if(rankWonPhotonID == g.client.photonID && Game.rankCount == 1){
                //if the client won, a campaign race won!
                int playerRacesWon = PlayerPrefs.GetInt(phpLogin.formLogin + "-playerRacesWon", 0);
                playerRacesWon++;
                PlayerPrefs.SetInt(phpLogin.formLogin + "-playerRacesWon", playerRacesWon);
                print("INCREMENTING " + phpLogin.formLogin + "-playerRacesWon >> " + playerRacesWon);

                // Progress is kept per login and per map level: the key joins formLogin,
                // curMapLevelNum and the suffix.
                int phasesCompleted = PlayerPrefs.GetInt(phpLogin.formLogin + Game.curMapLevelNum + "-phasesCompleted", 0);
                // Progress rises by at most one per win. For example, stored 1 with chosenPhase 3
                // becomes 2, while stored 3 with chosenPhase 3 stays 3.
                if (phasesCompleted < Game.chosenPhase)
                {
                    phasesCompleted++;
                    PlayerPrefs.SetInt(phpLogin.formLogin + Game.curMapLevelNum + "-phasesCompleted", phasesCompleted);
                    print("!!! INCREMENTING Game.chosenPhase:" + Game.chosenPhase + " phasesCompleted >> " + phasesCompleted);


                    PlayerPrefs.SetInt(phpLogin.formLogin + Game.curMapLevelNum + "-prevPhaseSelected", Game.kPhaseKillAll);
                }

                print("Game.curMapLevelNum=" + Game.curMapLevelNum);
                int numberOfRacesDone = PlayerPrefs.GetInt(phpLogin.formLogin + "-numberOfRacesDone", 0);

                // Same rule per map: stored 2 on level 4 becomes 3, while stored 4 on level 4
                // stays 4.
                if (numberOfRacesDone < Game.curMapLevelNum)
                {
                    numberOfRacesDone++;
                    PlayerPrefs.SetInt(phpLogin.formLogin + "-numberOfRacesDone", numberOfRacesDone);
                    print("!!! INCREMENTING Game.curMapLevelNum:" + Game.curMapLevelNum + " numberOfRacesDone >> " + numberOfRacesDone);
                    
                }

            }




            print(Game.rankCount + ". rankWonBot:" + rankWonPhotonID);

            // The finisher's vehicle gets the place and race time, then the game manager's car
            // info is updated.
            VehicleEntity rankWonCar = g.getPlayerWithPhotonID(rankWonPhotonID).drivingCar;
            rankWonCar.rankWon = Game.rankCount;
            rankWonCar.rankWonElapsedTime = g.elapsedTime;

            g.gameManager.updateCarInfo(rankWonCar);



            print("BOT! ---RPCrankWonInform-----------");
            print("BOT! rankWonCarName:" + rankWonPhotonID);
            print("BOT! rankWon:" + rankWonCar.rankWon);
            print("BOT! rankWonElapsedTime:" + rankWonCar.rankWonElapsedTime);

            //send in game Informer:
            string informText=string.Empty;

            // Places 1 to 3 get their own suffixes; any other count gets "th", so 5 gives "5th".
            switch (Game.rankCount)
            {
                case 1:
                    informText = "1st";
                    break;
                case 2:
                    informText = "2nd";
                    break;
                case 3:
                    informText = "3rd";
                    break;
                default:
                    informText = Game.rankCount+"th";
                    break;
            }
            string txt = rankWonCar.player.nickname + " finished " + informText + " place!";
            g.inform(txt, 4);
            // The list is re-sorted after the rank has been stored on the car.
            g.gameManager.sortThePlayerList();

        }


    }
}
