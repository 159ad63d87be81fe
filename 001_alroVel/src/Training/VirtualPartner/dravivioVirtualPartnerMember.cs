/*
 * Replays a recorded activity as a virtual partner. The constructor starts downloading the
 * activity. When the download completes, SetByActivity sets the weight and stores each timeseries,
 * reversed, in data. On every training time change, RecordValues takes from each attribute's
 * series the sample at elapsed time plus timeOffset, copies Dest as RouteDest, stores the values
 * and announces them. Access to data is locked because the download continuation may run at the
 * same time as RecordValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace alroVel.Training.VirtualPartner
{
  using alroVel.Activity;
  using alroVel.Route.RouteRecords;
  using alroVel.Training.Member;

  public class dravivioVirtualPartnerMember : dravivioTrainingMember
  {
    private dravivioRouteRecord partnerInfo;
    private Task downloadTask;
    protected Dictionary<dravivioAttribute, float[]> data = new Dictionary<dravivioAttribute, float[]>();
    protected double timeOffset;
    protected int timeIndex;

    public dravivioVirtualPartnerMember(dravivioTraining training, dravivioRouteRecord partnerInfo)
      : base(training)
    {
      this.partnerInfo = partnerInfo;

      DownloadActivity();
    }

    public dravivioRouteRecord PartnerInfo
    {
      get
      {
        return partnerInfo;
      }
    }

    public override string MemberName
    {
      get { return partnerInfo.UserName; }
    }

    public override string MemberAvatarUrl
    {
      get { return partnerInfo.UserAvatarURL; }
    }

    public override string MemberCountryCode
    {
      get { return partnerInfo.UserCountryCode; }
    }

    private float _memberWeight;
    public override float MemberWeight
    {
      get { return _memberWeight; }
    }

    public void DownloadData()
    {
      DownloadActivity();
    }

    protected double GetLastAtributeValue(dravivioAttribute atr)
    {
      dravivioAttributeValue val = GetLastActivityValueByAttribute(atr);
      if (val == null)
        return 0;
      return val.Value;
    }

    protected virtual dravivioAttributeValue[] RecordValues()
    {
      List<dravivioAttributeValue> recordedVals = new List<dravivioAttributeValue>();
      // The cast truncates, so ElapsedTime 12.7 with offset 0 reads index 12. A series shorter
      // than the index is left out instead of repeating its last sample.
      timeIndex = (int)(training.ElapsedTime + timeOffset);

      lock (data)
      foreach (dravivioAttribute atr in data.Keys)
      {
        float[] values = data[atr];
        if (timeIndex < values.Length)
        {
          recordedVals.Add(new dravivioAttributeValue(atr, values[timeIndex]));
          if (atr == dravivioAttribute.Dest)
            recordedVals.Add(new dravivioAttributeValue(dravivioAttribute.RouteDest, values[timeIndex]));
        }
      }
      lastActivityValues = recordedVals.ToArray();
      foreach (dravivioAttributeValue recordedVal in lastActivityValues)
        CallEvent(_ValueChanged, this, recordedVal);

      return lastActivityValues;
    }

    protected override void training_TrainingTimeChanged(dravivioTraining training)
    {
      base.training_TrainingTimeChanged(training);
      RecordValues();
    }

    private void DownloadActivity()
    {
      // Only a task in the Running state stops a new download from starting.
      if (downloadTask != null)
        if (downloadTask.Status == TaskStatus.Running)
          return;

      dravivioApiOperationGetActivity opGet = new dravivioApiOperationGetActivity(training.Creator, partnerInfo.ActivityID);

      // The continuation runs whatever the outcome; SetByActivity ignores a null result.
      downloadTask = opGet.Start().ContinueWith((Task t) =>
      {
        SetByActivity(opGet.Result);
      });
    }

    private void SetByActivity(dravivioActivity activity)
    {
      if (activity == null)
        return;

      _memberWeight = activity.UserWeight;
      lock (data)
      foreach (dravivioActivityTimeseries timeserie in activity.Timeseries)
      {
        // Add throws if an attribute already has a series in data. Each series is stored in
        // reverse of its downloaded order.
        data.Add(timeserie.Attribute, ((IEnumerable<float>)timeserie.Values).Reverse().ToArray());
      }
    }
  }
}
