/*
 * Shows one contest as a list item: its title, countdown, required stars, three pet slots and the
 * enter, vote and result buttons. SetData resets the view and starts WaitForData, which calls Load
 * on the contest and polls IsLoaded each frame before SetUI fills the panel once. SetUI starts the
 * SetTimer coroutine. SetTimer recomputes the contest stage from the UTC clock every frame, and
 * when the current stage's deadline passes it reloads through SetData. SetPet picks the slot
 * contents and button visibility from that stage, the user's own entries and the vote counts.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using UIWidgets;
using Firebase.Auth;

public class PetContestInfoView : ListViewItem, IViewData<Contest>
{
    public Button ButtonEnterContest;
    public Button ButtonStartingVoting;
    public Button ButtonViewResult;

    public PetVoteArenaView VoteArenaView;
    public PetContestResultPanelView ResultView;

    public Text TextContestTitle;
    public Text TextDueDate;
    public Text TextContestAnnotationl;

    public RareStarSliderView StarView;

    /// <summary>
    /// Expected to hold exactly three slots. Awake only logs when it does not, and SetPet indexes
    /// it up to 2.
    /// </summary>
    public List<ContestPetPlacementSlotView> PetSlotS;
    public ContestPrizesView PrizesViewer;

    /// <summary>
    /// Makes SetUI fill the panel only once per load. ResetUI and the loading loop clear it.
    /// </summary>
    bool didSetContest = false;

    /// <summary>
    /// Must be assigned before SetUI runs, because SetUI compares the contest stage with
    /// VC.CurrentStage.
    /// </summary>
    public PetContestViewController VC = null;
    Contest ContestCache;

    FirebaseAuth auth;
    FirebaseUser authUser;

    protected override void Awake()
    {
        base.Awake();

        if (PetSlotS.Count != 3)
        {
            Debug.Log("Something is missing");
        }

        auth = FirebaseAuth.DefaultInstance;
        // The user is read once here, so SetPet's anonymous check never sees a later sign-in or
        // sign-out.
        authUser = auth.CurrentUser;
    }

    public void SetData(Contest item)
    {
        gameObject.SetActive(true);
        // ResetUI stops every coroutine on this component, including a running timer or load loop,
        // before the new contest is cached.
        ResetUI();
        ContestCache = item;


        if (ContestCache != null)
            StartCoroutine(WaitForData());
    }

    public void ResetUI()
    {
        StopAllCoroutines();

        didSetContest = false;

        ButtonEnterContest.gameObject.SetActive(false);
        ButtonStartingVoting.gameObject.SetActive(false);
        ButtonViewResult.gameObject.SetActive(false);

        TextContestTitle.text = string.Empty;
        TextDueDate.text = string.Empty;
        TextContestAnnotationl.text = "LOADING";

        StarView.ResetUI();
        StarView.gameObject.SetActive(false);

        PetSlotS.ForEach(each => each.ResetUI());
    }

    /// 정보를 가져온 뒤, SetUI 진행
    IEnumerator WaitForData()
    {
        ContestCache.Load();
        while (!ContestCache.IsLoaded)
        {
            didSetContest = false;

            yield return null;
        }

        SetUI();
    }

    public void SetUI()
    {
        if (didSetContest == true)
            return;

        didSetContest = true;

        // If the contest's stage differs from the controller's current stage, this item is hidden
        // and its coroutines are stopped.
        if (ContestCache.Stage != VC.CurrentStage)
        {
            StopAllCoroutines();
            gameObject.SetActive(false);
        }

        ContestSetting setting = ContestCache.GetSetting();

        // ContestInfo Info Panel
        TextContestTitle.text = I2.Loc.LocalizationManager.GetTranslation(setting.ContestName);

        StartCoroutine(SetTimer());

        SetPet();

        //빈 오브젝트들을 생성
        StarView.SetStar(setting.RequiredStar);

        //컨테스트 창이 뜨면, 펫 참가자 순위 리스트업
        ButtonStartingVoting.onClick.RemoveAllListeners();
        ButtonViewResult.onClick.RemoveAllListeners();

        ButtonViewResult.onClick.AddListener(() =>
        {
            ResultView.SetContest(ContestCache);
        });

        ButtonStartingVoting.onClick.AddListener(() =>
        {
            VoteArenaView.SetArenaView(ContestCache, ButtonStartingVoting.gameObject);
        });
    }

    void SetPet()
    {
        // In the Entering stage, own pets fill the slots with rank 0 and the next free slot gets
        // an empty placeholder. For example, two joined pets fill slots 0 and 1 and slot 2 becomes
        // empty, while three joined pets leave no placeholder.
        if (ContestCache.Stage == Contest.eContestStages.Entering)
        {
            TextContestAnnotationl.text = I2.Loc.LocalizationManager.GetTranslation("Contest_AnnotationEnter");
            ButtonEnterContest.gameObject.SetActive(true);
            ButtonEnterContest.onClick.RemoveAllListeners();
            ButtonEnterContest.onClick.AddListener(()=>
            {
                PrizesViewer.SetPrizes(ContestCache.GetSetting());
            });
            ButtonStartingVoting.gameObject.SetActive(false);
            ButtonViewResult.gameObject.SetActive(false);

            // Assumes at most three joined pets, matching the slot count.
            for (int i = 0; i < ContestCache.SelfJoinedPet.Count; i++)
            {
                PetSlotS[i].Cache(ContestCache.SelfJoinedPet[i], 0, ContestCache);
            }

            if (ContestCache.SelfJoinedPet.Count < 3)
            {
                PetSlotS[ContestCache.SelfJoinedPet.Count].CacheEmpty(ContestCache);
            }
        }
        else
        {
            // orderList is a deferred LINQ query sorted by vote count, highest first, so each
            // Count() and ElementAt() call enumerates and sorts it again.
            var orderList = ContestCache.VoteCountAllUser.OrderByDescending(each => each.Value);

            //자신의 펫을 등록한 컨테스트
            if (ContestCache.SelfJoinedPet.Count > 0)
            {
                for (int i = 0; i < ContestCache.SelfJoinedPet.Count; i++)
                {
                    Debug.Log("selfjoinedpet count " + ContestCache.SelfJoinedPet.Count + ", i " + i);
                    for (int j = 0; j < orderList.Count(); j++)
                    {
                        // A pet's rank is its one-based position in the ordering. For example,
                        // votes A:5, B:9, C:2 give A rank 2. An own pet missing from the vote
                        // table keeps its reset slot.
                        if (ContestCache.SelfJoinedPet[i] == orderList.ElementAt(j).Key)
                        {
                            PetSlotS[i].Cache(ContestCache.SelfJoinedPet[i], j + 1, ContestCache);
                        }
                    }
                }
            }
            //그냥 관전
            else
            {
                // Spectators see the top min(3, number of voted pets) entries, ranked 1, 2 and 3.
                int shownPetCount = 3;

                // 페이지 규격에 맞지 않으면 이상하게 나온다.
                shownPetCount = Mathf.Clamp(shownPetCount, 0, orderList.Count());
                Debug.Log("wincount is " + shownPetCount);
                for (int i = 0; i < shownPetCount; i++)
                {
                    PetSlotS[i].Cache(orderList.ElementAt(i).Key, i + 1, ContestCache);
                }
            }
        }


        if (ContestCache.Stage == Contest.eContestStages.Voting)
        {
            ButtonEnterContest.gameObject.SetActive(false);
            // A user who has already voted, or an anonymous Firebase user, gets the result button
            // instead of the voting button.
            if (ContestCache.VoteCountSelf.Count != 0 ||
                (authUser != null && authUser.IsAnonymous))
            {
                ButtonStartingVoting.gameObject.SetActive(false);
                ButtonViewResult.gameObject.SetActive(true);
            }
            else
            {
                ButtonStartingVoting.gameObject.SetActive(true);
                ButtonViewResult.gameObject.SetActive(false);
            }

            if (ContestCache.SelfJoinedPet.Count > 0)
            {
                TextContestAnnotationl.text = I2.Loc.LocalizationManager.GetTranslation("Contest_AnnotationYourPetz");
            }
            else
            {
                TextContestAnnotationl.text = I2.Loc.LocalizationManager.GetTranslation("Contest_AnnotationCurrentTop");
            }
        }
        else if (ContestCache.Stage == Contest.eContestStages.End)
        {
            Debug.Log("SET PET stage is end?");
            ButtonEnterContest.gameObject.SetActive(false);
            ButtonStartingVoting.gameObject.SetActive(false);
            ButtonViewResult.gameObject.SetActive(true);

            TextDueDate.text = I2.Loc.LocalizationManager.GetTranslation("COMPLETE");

            if (ContestCache.SelfJoinedPet.Count > 0)
            {
                TextContestAnnotationl.text = I2.Loc.LocalizationManager.GetTranslation("Contest_AnnotationYourPetzResult");
            }
            else
            {
                TextContestAnnotationl.text = I2.Loc.LocalizationManager.GetTranslation("Contest_AnnotationWinning");
            }
        }
    }

    IEnumerator SetTimer()
    {
        while (true)
        {
            TimeSpan enteringTimeRemain = ContestCache.DateTimeStartVoting.Subtract(DateTime.UtcNow);
            TimeSpan votingTimeRemain = ContestCache.DateTimeEndVoting.Subtract(DateTime.UtcNow);

            // When the contest's current stage has run out, the text shows Updating... and the
            // coroutine waits three real-time seconds. It then marks the contest unloaded and
            // calls SetData, which stops the coroutines and reloads.
            if ((ContestCache.Stage == Contest.eContestStages.Entering && enteringTimeRemain.TotalSeconds <= 0)
                || (ContestCache.Stage == Contest.eContestStages.Voting && votingTimeRemain.TotalSeconds <= 0))
            {
                TextDueDate.text = "Updating...";

                yield return new UnityEngine.WaitForSecondsRealtime(3.0f);

                ContestCache.IsLoaded = false;
                SetData(ContestCache);
            }

            // The stage follows the clock: Entering before voting starts, Voting before voting
            // ends, otherwise End. For example, voting that starts in 90 minutes gives Entering
            // with a Contest_LeftToStart countdown.
            if (enteringTimeRemain.TotalSeconds > 0)
            {
                TextDueDate.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("Contest_LeftToStart"), Utility.FormatTimeSpan(enteringTimeRemain, TimeSpanFormat.ThreeLargestUnit));
                ContestCache.Stage = Contest.eContestStages.Entering;
            }
            else if (votingTimeRemain.TotalSeconds > 0)
            {
                TextDueDate.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("Contest_LeftToFinish"), Utility.FormatTimeSpan(votingTimeRemain, TimeSpanFormat.ThreeLargestUnit));
                ContestCache.Stage = Contest.eContestStages.Voting;
            }
            else
            {
                TextDueDate.text = I2.Loc.LocalizationManager.GetTranslation("COMPLETE");
                ContestCache.Stage = Contest.eContestStages.End;

                // Once End is reached the countdown is final, so every coroutine on this component
                // is stopped.
                StopAllCoroutines();
            }

            yield return null;
        }
    }
}
