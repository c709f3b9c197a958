// A stand-in for the ZalleRo browser extension's content script. The real one reads the Throne
// sign-in and makes the purchases; this one connects to the app's bridge (ExtensionBridge),
// reports that nobody is signed in, and refuses every batch.
const socket = new WebSocket("ws://localhost:18765/");

function send(message) {
  socket.send(JSON.stringify(message));
}

socket.addEventListener("open", () => {
  send({ action: "connected" });
  send({ action: "not-logged-in" });
});

socket.addEventListener("message", (event) => {
  let message;
  try {
    message = JSON.parse(event.data);
  } catch {
    return;
  }
  if (message.action === "start-batch") {
    send({ action: "error", message: "The extension stand-in makes no purchases." });
  } else if (message.action === "stop") {
    send({ action: "batch-stopped" });
  }
});
