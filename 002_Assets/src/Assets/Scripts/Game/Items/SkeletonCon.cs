/*
 * Tracks the item model hung under a node's skeletonCon object and makes it clickable only while
 * the node is not OUT. update keeps searching until the model appears and plays the equip sparks
 * once when it is found. On each later call it adds or removes a MeshCollider and a HeroItemClick,
 * wired to the node's mouse handlers, to match the node's state.
 */
using System;
using UnityEngine;

public class SkeletonCon
{
    public GameObject skeletonCon;
    public GameObject skeletonConHeroItem;
    private MeshCollider skeletonConHeroItemMeshCollider;
    public HeroItem heroItem;
    private HeroItemClick skeletonConHeroItemMonoBehaviour;
    private GameItem_node node;
    public SkeletonCon(GameItem_node node){
        this.node = node;
    }
    
    public void update(){
        // A destroyed model compares equal to null in Unity, so a replacement is found again and
        // sparks again.
        if(this.skeletonConHeroItem == null){
            findHeroItem();
            if(this.skeletonConHeroItem == null){
                return;
            }else{
                doConnectStuff();
            }
        }
        
        if(this.node.currentState == ENodeState.OUT){
            removeMeshCollider();
        }else{
            addMeshCollider();
        }
    }
    
    private void removeMeshCollider(){
       // Both components are removed together, and the collider reference alone decides whether
       // they are treated as present.
       if(this.skeletonConHeroItemMeshCollider == null) return;
       GameObject.Destroy(this.skeletonConHeroItemMeshCollider);
       this.skeletonConHeroItemMeshCollider = null;
       GameObject.Destroy(this.skeletonConHeroItemMonoBehaviour);
       this.skeletonConHeroItemMonoBehaviour = null;
    }
    
    private void addMeshCollider(){
       if(this.skeletonConHeroItemMeshCollider != null) return;
       this.skeletonConHeroItemMeshCollider = this.skeletonConHeroItem.AddComponent<MeshCollider>();
       this.skeletonConHeroItemMonoBehaviour = this.skeletonConHeroItem.AddComponent<HeroItemClick>();
       this.skeletonConHeroItemMonoBehaviour.init(new HeroItemClick.OnClickFunction(this.node.mouseUp), new HeroItemClick.OnOverFunction(this.node.mouseOver), new HeroItemClick.OnOutFunction(this.node.mouseExit));
    }
    
    public void findHeroItem(){
        if(this.skeletonCon == null) return;
        if(this.skeletonCon.transform.childCount == 0) return;
        // Only the first child is used, and its HeroItem comes from the avatar entry "CON_" plus
        // the node id.
        this.skeletonConHeroItem = this.skeletonCon.transform.GetChild(0).gameObject;
        string heroItemId = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.CurrentAvatar.getItem("CON_"+this.node.id).getItem("heroItemId").Value.String;
        this.heroItem = FacadeManager.dataFacade.heroItemFacade[heroItemId];
        
        
        // Components already on the model are reused, and a reused HeroItemClick is rewired to
        // this node.
        this.skeletonConHeroItemMeshCollider = this.skeletonConHeroItem.GetComponent<MeshCollider>();
        this.skeletonConHeroItemMonoBehaviour = this.skeletonConHeroItem.GetComponent<HeroItemClick>();
        if(this.skeletonConHeroItemMonoBehaviour != null){
           this.skeletonConHeroItemMonoBehaviour.init(new HeroItemClick.OnClickFunction(this.node.mouseUp), new HeroItemClick.OnOverFunction(this.node.mouseOver), new HeroItemClick.OnOutFunction(this.node.mouseExit));
        }
    }
    
    private void doConnectStuff(){
        GameObject sparksPrefab = FacadeManager.Instance.getItem("prototypes.specialEffects.equipSparks").Value.GameObject;
        
        GameObject.Instantiate(sparksPrefab, this.skeletonConHeroItem.transform.position, this.skeletonConHeroItem.transform.rotation);
    }
}
