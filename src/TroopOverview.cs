/*
 * Shows a battle summary by writing five counts (kills, dragon area kills, dead, wounded,
 * survived) into their labels as plain numbers.
 */
using UnityEngine;

public class TroopOverview : MonoBehaviour {
	public class Data {
		public long kill;
        public long dragonAoeKill;
		public long survived;
		public long wounded;
		public long dead;
	}
	
	public UILabel kill;
    public UILabel dragonAoeKill;
    public UILabel killed;
	public UILabel wounded;
	public UILabel survived;
	
	public void SeedData(Data d) {
		kill.text = d.kill.ToString();
        // The "killed" label shows the dead count from the data.
        killed.text = d.dead.ToString();
		wounded.text = d.wounded.ToString();
		survived.text = d.survived.ToString();
        dragonAoeKill.text = d.dragonAoeKill.ToString();
    }
}
