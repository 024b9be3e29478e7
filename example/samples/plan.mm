<map version="0.9.0">
<node ID="root" TEXT="Holiday">
  <node ID="travel" TEXT="Travel" BACKGROUND_COLOR="#3366ff"><cloud/>
    <node ID="train" TEXT="Train tickets"/>
    <node ID="hotel" TEXT="Hotel"><arrowlink DESTINATION="budget"/></node>
  </node>
  <node ID="budget" TEXT="Budget" COLOR="#cc0000"/>
</node>
</map>
